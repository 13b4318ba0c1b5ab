/*
 * Shows campaign progress on the five campaign planets and their bases, and advances the player's
 * chapter and opponent counters after a won fight. FillCampaignPlanets first maps planets to slots
 * by CampaignIndex. It then gives each slot a chapter from the current block of five, with a
 * status taken from the player's chapter. FillCampaignBases relies on that mapping to label the
 * bases of one planet.
 */
using UnityEngine;

public class CampaignManager : MonoBehaviour {
    
    private Planet[] campaignPlanets = new Planet[5];
    
    /// <summary>
    /// Status codes passed to the planet icons; CampaignChapterStatusUnavailable has no
    /// initializer, so it holds 0.
    /// </summary>
    public static int CampaignChapterStatusCurrent = 1, 
                      CampaignChapterStatusLocked = 2,
                      CampaignChapterStatusDone = 3,
                      CampaignChapterStatusUnavailable;
    
    public static CampaignManager ActiveInstance {
        get; private set;
    }
    
    private void Awake() {
        ActiveInstance = this;
    }

    private void OnEnable() {
    }

    private void OnDisable() {
    }
    
    private void initCampaignPlanets() {
        foreach (Planet planet in PlanetManager.Planets) {
            if (planet.CampaignIndex > -1)
            campaignPlanets[planet.CampaignIndex] = planet;
        }
    }
    
    public void FillCampaignPlanets() {
        initCampaignPlanets();

        int chapterFirst = 0,
            chapterLast = 0,
            currentChapter = GameState.Player.CampaignChapter;
        
        
        // Rounds down to the first chapter of the current block of five. Chapter 7 gives 7 - (6 %
        // 5) = 6, so the planets show chapters 6 to 10, while chapter 5 gives 1.
        chapterFirst = currentChapter - ((currentChapter - 1) % 5);

        chapterLast = chapterFirst;
        foreach (Planet planet in campaignPlanets) {
            CampaignChapter campaignChapter = Campaign.GetChapter(chapterLast);
            int chapterStatus = CampaignChapterStatusLocked;
            if (chapterLast < GameState.Player.CampaignChapter) chapterStatus = CampaignChapterStatusDone;
            else if (chapterLast == GameState.Player.CampaignChapter) chapterStatus = CampaignChapterStatusCurrent;
            
            planet.icon.SetupCampaign(campaignChapter, chapterStatus);
            chapterLast++;
        }
    }
    
    public void UpdateAfterSuccessfulCampaignFight() {
        // A win against the fifth opponent moves the player to the chapter's NextChapterID and
        // back to opponent 1; any other win just moves on to the next opponent.
        if (GameState.Player.CampaignChapterOpponent == 5) {
            CampaignChapter chapter = Campaign.GetChapter(GameState.Player.CampaignChapter);
            GameState.Player.CampaignChapter = chapter.NextChapterID;
            GameState.Player.CampaignChapterOpponent = 1;
            WorldViewManager.ActiveInstance.RemoveLastHistoryItem();
        }
        else GameState.Player.CampaignChapterOpponent++;
    }
    
    
    public void FillCampaignBases(int planetIndex, CampaignChapter chapter) {
        Planet planet = campaignPlanets[planetIndex];
        int count = 0;
        foreach (HomeBase homeBase in planet.Homebases) {
            MetaBattleUserDAO opponent = null;
            bool isBoss = false;
            if (chapter.Opponents != null && chapter.Opponents.Length > count) {
                opponent = chapter.Opponents[count];
                isBoss = opponent.id == chapter.BossId;
            }

            int taskState = 0;
            // CampaignChapterOpponent is 1-based and count is 0-based. With opponent 3, bases 0
            // and 1 get state 0, base 2 gets 1 and every later base gets 2.
            if ( count > GameState.Player.CampaignChapterOpponent - 1) taskState = 2;
            else if (count == GameState.Player.CampaignChapterOpponent - 1) taskState = 1;
            
            homeBase.Icon.SetupCampaignOpponent(opponent, isBoss, taskState, chapter.ChapterID, count + 1);
            count++;
        }
        
        Debug.Log("end");
    }
}
