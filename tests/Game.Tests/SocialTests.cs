using System;
using System.Linq;
using System.Net.Sockets;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// The leaderboard, visiting another player's base, the arena overview.
[Collection("Game")]
public class SocialTests
{
    const string Window = "Gui/BottomRight/WinBattleList(Clone)/";

    // Other players log in on their own devices before the game does, so they rank above it.
    static void AddPlayers(GameRun game, int count)
    {
        for (int i = 1; i <= count; i++)
        {
            using (TcpClient other = new TcpClient("127.0.0.1", 10000))
            {
                byte[] data = SimpleBSON.Dump(new ServerCmdLogin("other" + i, ServerCmdLogin.Type.DeviceID).Encode());
                other.GetStream().Write(data, 0, data.Length);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => game.Server.Game.Players.Count == i, 5000), "no player " + i);
            }
        }
    }

    static void Click(string path)
    {
        GameRun.Touch("click " + path);
    }

    [Fact]
    public void LeaderboardOpensAtThePlayerLoadsTheOtherPageAndRefreshes()
    {
        using (GameRun game = new GameRun())
        {
            AddPlayers(game, 20); // a full page (LEADERBOARD_PAGE_SIZE) above the player
            game.RunToBase();
            string me = GameState.Player.DAO.name;
            Click("GuiMain/mainMenu/ButtonBattle");
            game.RunUntil(() => Scenes.Find(Window + "ButtonLeaderboard") != null);
            Click(Window + "ButtonLeaderboard");
            // the player's page (the second) comes first, the first page is then asked for as it comes into view
            Assert.True(game.RunUntil(() => game.Texts().Contains("NameT: " + me) && game.Texts().Contains("NameT: Monkey 1\n")), "no pages");
            tk2dUIScrollableArea area = Scenes.Find(Window + "ScrollAreaLeaderboard").GetComponent<tk2dUIScrollableArea>();
            float atMe = area.Value;
            Assert.True(atMe > 0.25f, "not scrolled to the player: " + atMe);
            area.Value = 0;
            Click(Window + "ButtonScrollToPlayer");
            Assert.Equal(atMe, area.Value);
            LeaderboardPage shown = Scenes.Find(Window + "leaderPagePrefab(Clone)").GetComponent<LeaderboardPage>();
            Click(Window + "ButtonLeaderboardRefresh");
            Assert.True(game.RunUntil(() => shown == null && game.Texts().Contains("NameT: " + me)), "no new pages after refresh");
        }
    }

    [Fact]
    public void VisitFromTheLeaderboardShowsTheOtherBase()
    {
        using (GameRun game = new GameRun())
        {
            AddPlayers(game, 1);
            game.RunToBase();
            Click("GuiMain/mainMenu/ButtonBattle");
            game.RunUntil(() => Scenes.Find(Window + "ButtonLeaderboard") != null);
            Click(Window + "ButtonLeaderboard");
            Assert.True(game.RunUntil(() => game.Texts().Contains("NameT: Monkey 1")), "no leaderboard");
            Click(Window + "leaderPagePrefab(Clone)/leaderCardPrefab(Clone)/infoButton");
            Click(Window + "leaderPagePrefab(Clone)/leaderCardPrefab(Clone)/visitButton");
            string shown = StringDB.Get(218).Replace("[USERNAME]", "Monkey 1");
            Assert.True(game.RunUntil(() => game.Texts().Contains(shown)), "no visit message");
            Assert.Equal("Monkey 1", GameState.Opponent.DAO.name);
            Assert.Same(HomeBase.ReplayHomeBase, BasesManager.CurrentHomeBase);
            Assert.Equal(game.Server.Game.Players[0].Buildings.Count, GameState.Opponent.Buildings.Count);
        }
    }

    [Fact]
    public void ArenaShowsTheOpponentsWithTheirRanks()
    {
        using (GameRun game = new GameRun())
        {
            AddPlayers(game, 2);
            game.RunToBase();
            Click("GuiMain/mainMenu/ButtonWorld");
            Planet arena = PlanetManager.Planets.First(p => p.IsArenaPlanet);
            Assert.True(game.RunUntil(() => arena.icon.gameObject.activeSelf), "no star map");
            GameRun.Touch("click Gui/World/planetInfo(Clone)#2/trigger");
            Assert.True(game.RunUntil(() => arena.Homebases[0].Icon.gameObject.activeSelf), "no arena");
            Assert.True(game.RunUntil(() => game.Texts().Contains("baseIcon(Clone)#2/levelNameCombo/NameT: Monkey 1")), "no opponent icon");
            Assert.Contains("baseIcon(Clone)#2/RankTex: 1", game.Texts());
            Assert.Equal(3, GameState.Player.DAO.rank);
            // each opponent once, as the arena answer lists them; not the player's own base
            Assert.Equal(new[] { "Monkey 1", "Monkey 2" }, arena.Homebases.Where(b => b.Icon.gameObject.activeSelf).Select(b => b.User.DAO.name));
            GameRun.Touch("click Gui/World/baseIcon(Clone)#2/trigger"); // the opponent's base: ready to attack
            Assert.True(game.RunUntil(() => BattleUi.ActiveInstance.gameObject.activeSelf && GameState.Opponent.DAO.name == "Monkey 1"), "no opponent base");
            Assert.True(BattleUi.ActiveInstance.StartButton.activeSelf);
        }
    }
}
