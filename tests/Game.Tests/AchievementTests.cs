using System.IO;
using System.Linq;
using MongoDB.Bson;
using UnityEngine;
using Xunit;

// Tasks and their rewards, progress pushed by the server, the campaign map, the tutorial.
[Collection("Game")]
public class AchievementTests
{
    // The server counts a won battle for the player's battle achievement (first star reached) and pushes the progress.
    static BsonDocument WinABattle(GameRun game)
    {
        BsonDocument status = game.Server.Game.Players[0].Achievements[0];
        lock (game.Server.Game)
        {
            status["current_value"] = 1;
            status["status_loot_1"] = 1;
        }
        game.Server.Push(new BsonDocument { { "meta", "ClientCmdAchievementStatusUpdate" }, { "id", 0 }, { "errorCode", -1 }, { "status", status } });
        return status;
    }

    [Fact]
    public void ProgressPushShowsTheMessageAndTheTaskBadge()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Assert.DoesNotContain("AchievementsClaimableText", game.Texts()); // the badge hides at 0
            WinABattle(game);
            string reached = StringDB.Get(178) + ":\n" + StringDB.Get(30001);
            Assert.True(game.RunUntil(() => game.Texts().Contains(reached)), "no achievement message");
            Assert.Contains("mainMenu/ClaimableAchievements/AchievementsClaimableText: 1", game.Texts());
        }
    }

    [Fact]
    public void ClaimingATaskRewardPaysItAndClearsTheBadge()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            BsonDocument status = WinABattle(game);
            Assert.True(game.RunUntil(() => game.Texts().Contains("mainMenu/ClaimableAchievements/AchievementsClaimableText: 1")), "not claimable");
            Scenes.Touch("click GuiMain/mainMenu/ButtonTasks", 0.1f, TextWriter.Null);
            string card = "Gui/BottomRight/WinAchievements(Clone)/ScrollAreaLongterm/contentContainer/LongtermPrefab(Clone)/";
            Assert.True(game.RunUntil(() => game.Texts().Contains(card + "claimText: " + StringDB.Get(177))), "no claimable task");
            int cores = GameState.Player.DAO.powerCore;
            Scenes.Touch("click " + card + "claimButton", 0.1f, TextWriter.Null);
            Assert.True(game.RunUntil(() => !game.Texts().Contains("AchievementsClaimableText")), "badge not cleared");
            Assert.Equal(cores + 5, GameState.Player.DAO.powerCore);  // loot 1: 5 power cores
            Assert.Equal(2, status["status_loot_1"].ToInt32());
            Assert.Contains(card + "claimText: 1/5", game.Texts());
        }
    }

    [Fact]
    public void CampaignMapShowsTheChaptersAndTheCurrentChaptersOpponents()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Scenes.Touch("click GuiMain/mainMenu/ButtonWorld", 0.1f, TextWriter.Null);
            Planet[] chapters = PlanetManager.Planets.Where(p => p.IsCampaignPlanet).OrderBy(p => p.CampaignIndex).ToArray();
            Assert.True(game.RunUntil(() => chapters[0].icon.gameObject.activeSelf), "no star map");
            Assert.Contains("planetInfo(Clone)#8/subtitle: " + StringDB.Get(275).ToUpper() + " 5", game.Texts());
            Assert.False(chapters[0].icon.lockMark.gameObject.activeSelf);
            Assert.True(chapters[1].icon.lockMark.gameObject.activeSelf);
            GameRun.Touch("click Gui/World/planetInfo(Clone)#4/trigger");
            Assert.True(game.RunUntil(() => game.Texts().Contains("baseIcon(Clone)#12/category: " + StringDB.Get(275).ToUpper() + " 1_" + StringDB.Get(290))), "no opponents");
            GameRun.Touch("click Gui/World/baseIcon(Clone)#10/trigger"); // 1_3 waits behind 1_2, the first after the tutorial's
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(273))), "1_3 not locked");
            GameRun.Touch("click Gui/World/baseIcon(Clone)#9/trigger");
            Assert.True(game.RunUntil(() => BattleUi.ActiveInstance.gameObject.activeSelf && GameState.Opponent.DAO.name == "Pirate 2"), "1_2 not open");
        }
    }
}
