/*
 * Keeps the main menu's task markers in step with the player's achievements. On Awake it becomes
 * the reachable instance and subscribes to achievement status updates from the server. Each
 * successful update is written into the matching achievement and announced on screen if its loot
 * became claimable, and then the markers are recounted. UpdateAchievementUi counts remaining daily
 * and claimable achievements and passes both counts to the main menu.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
  private static AchievementManager activeInstance;

  public static AchievementManager ActiveInstance
  {
    get
    {
      return AchievementManager.activeInstance;
    }
  }

  private void Awake()
  {
    AchievementManager.activeInstance = this;
    this.NetworkSetup();
  }

  public void NetworkSetup()
  {
    CommandProcessor.RegisterCallback(typeof (ClientCmdAchievementStatusUpdate), this.AchievementUpdateCallback, null);
  }

  private void AchievementUpdateCallback(BaseClientCmd command, Object parameter)
  {
    ClientCmdAchievementStatusUpdate achievementStatusUpdate = (ClientCmdAchievementStatusUpdate) command;
    // A failed update changes neither the achievements nor the markers.
    if (achievementStatusUpdate.ErrorCode != (int)ErrorCode.NoError)
      return;
    // The loop does not stop at the first match, so every achievement carrying the same ref
    // receives the status.
    foreach (Achievement achievement in GameState.Player.Achievements)
    {
      if (achievement.DAO.achievement_ref == achievementStatusUpdate.status.achievement_ref)
      {
        achievement.SetData(achievementStatusUpdate.status);
        if (achievement.lootClaimable)
          Message.show(StringDB.Get(178) + ":\n" + achievement.Name, OnscreenMessages.ActiveInstance.achievementColor);
      }
    }
    this.UpdateAchievementUi();
  }

  private void Start()
  {
    this.InitUserAchievements();
  }

  private void InitUserAchievements()
  {
    // At Start the recount runs only if the network connection is already open; otherwise this
    // recount is skipped.
    if (!NetworkConnection.IsOpen())
      return;
    this.UpdateAchievementUi();
  }

  public void UpdateAchievementUi()
  {
    int remainingDailyCount = 0;
    int claimableCount = 0;
    foreach (Achievement achievement in GameState.Player.Achievements)
    {
      if (achievement.isRemainingDaily)
        ++remainingDailyCount;
      if (achievement.lootClaimable)
        ++claimableCount;
    }
    GuiMain.ActiveInstance.mainMenu.UpdateTaskmarkers(remainingDailyCount, claimableCount);
  }

  private void OnDisable()
  {
  }
}
