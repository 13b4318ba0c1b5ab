using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// The replay jobs as a player does them: a battle against another player is recorded, listed, watched.
[Collection("Game")]
public class ReplayJobTests
{
    const string Card = "Gui/BottomRight/WinBattleUnits(Clone)/scrollContainer/UnitCardPrefab(Clone)/Launchbutton";

    static void Click(string path)
    {
        GameRun.Touch("click " + path);
    }

    // A second device logs in, so the server holds another player to fight.
    static TcpClient OtherDevice(string device)
    {
        TcpClient other = new TcpClient("127.0.0.1", 10000);
        byte[] data = SimpleBSON.Dump(new ServerCmdLogin(device, ServerCmdLogin.Type.DeviceID).Encode());
        other.GetStream().Write(data, 0, data.Length);
        return other;
    }

    // Star map, the arena planet, the other player's base, ATTACK, launch the Bat, END.
    static void AttackAndEnd(GameRun game)
    {
        Click("GuiMain/mainMenu/ButtonWorld");
        Planet arena = PlanetManager.Planets.First(p => p.IsArenaPlanet);
        Assert.True(game.RunUntil(() => arena.icon.gameObject.activeInHierarchy), "no star map");
        arena.icon.trigger.SimulateClick();
        BaseIcon icon = arena.Homebases[0].Icon;
        Assert.True(game.RunUntil(() => icon.gameObject.activeInHierarchy && arena.Homebases[0].User.DAO._id != GameState.Player.DAO._id), "no arena opponent");
        icon.Trigger.SimulateClick();
        Assert.True(game.RunUntil(() => Scenes.Find("BattleUi/StartButton/ButtonStartBattle") != null), "no battle screen");
        Click("BattleUi/StartButton/ButtonStartBattle");
        Assert.True(game.RunUntil(() => BattleManager.BattleID == "battle1"), "no battle started on the server");
        Click(Card);
        Unit bat = GameState.FindPlayerUnit(1);
        Assert.True(game.RunUntil(() => bat.View != null && bat.BattleState.Status == BattleStatus.Active), "the Bat never entered the battle");
        for (int i = 0; i < 30; i++) EngineLoop.RunFrame(0.1f);
        Click("BattleUi/ButtonEndBattle");
        Assert.True(game.RunUntil(() => Scenes.Find("BattleUi/resultScreen/LootButton") != null), "no result screen");
    }

    // The other player, logged in before the game so the arena holds it.
    static TcpClient Opponent(GameRun game)
    {
        TcpClient other = OtherDevice("other-device");
        Assert.True(game.RunUntil(() => game.Server.Game.Players.Count == 1), "the other device has no player");
        return other;
    }

    const string Entry = "Gui/BottomRight/WinBattleList(Clone)/msgPrefab(Clone)/";

    [Fact]
    public void BattleAgainstAnotherPlayerIsRecordedOnTheServer()
    {
        using (GameRun game = new GameRun())
        using (TcpClient other = Opponent(game))
        {
            game.RunToBase();
            AttackAndEnd(game);
            var battle = game.Server.Game.Battles["battle1"];
            Assert.True(game.RunUntil(() => battle["battle_end"] != 0), "the battle never ended on the server");
            Assert.Equal(game.Server.Game.Players[0].Id, battle["defender_id"].AsString);
            // The header: version 1 with LZF, the property count, the defender's 14 buildings and the Bat.
            byte[] replay = battle["replay_event_data"].AsByteArray;
            Assert.Equal(new byte[] { 65, (byte)BattleState.PropertyCount, 14, 1 }, replay.Take(4).ToArray());
            Assert.True(replay.Length > 4, "no tracks recorded");
        }
    }

    [Fact]
    public void BattleHistoryListsTheBattlesOfTheLogin()
    {
        using (GameRun game = new GameRun())
        using (TcpClient other = Opponent(game))
        {
            game.RunToBase();
            AttackAndEnd(game);
            // The player starts the game again.
            EngineLoop.Quit();
            EngineLoop.LoadScene(Scenes.Loader);
            game.RunToBase();
            ReplayBattleDAO listed = Assert.Single(GameState.ReplayList);
            Assert.Equal("battle1", listed._id);
            // the listed battle keeps its seed and start
            Assert.Equal(game.Server.Game.Battles["battle1"]["seed"].AsInt32, listed.seed);
            Assert.Equal(game.Server.Game.Battles["battle1"]["battle_start"].AsInt32, listed.battle_start);
            Click("GuiMain/mainMenu/ButtonBattle");
            Assert.True(game.RunUntil(() => game.Texts().Contains(Entry + "titleText: " + StringDB.Get(260))), "no battle in the history");
            Assert.Contains(Entry + "descText: " + StringDB.Get(258).Replace("[NAME]", "Monkey 1").Replace("[RANK]", "1").Replace("[LEVEL]", "3"), game.Texts());
            Assert.False(WinBattleList.ActiveInstance.NoHistoryMonkey.activeSelf);
        }
    }

    [Fact]
    public void ReplayOfTheBattlePlaysUntilEnded()
    {
        using (GameRun game = new GameRun())
        using (TcpClient other = Opponent(game))
        {
            game.RunToBase();
            AttackAndEnd(game);
            Click("BattleUi/resultScreen/LootButton");
            Assert.True(game.RunUntil(() => GameState.ReplayList.Count == 1 && Scenes.Find("GuiMain/mainMenu/ButtonBattle") != null), "no replay update");
            Click("GuiMain/mainMenu/ButtonBattle");
            Assert.True(game.RunUntil(() => Scenes.Find(Entry + "infoButton") != null), "no battle in the history");
            Click(Entry + "infoButton");
            Click(Entry + "replayButton");
            // The recorded Bat comes back on the replay base and plays its track.
            Assert.True(game.RunUntil(() => BattleGrid.ActiveInstance.transform.Find("Bat L1 (ID: -1)")?.gameObject.activeSelf == true), "the Bat is not replayed");
            Assert.True(ReplayManager.IsActive() && BattleUi.ActiveInstance.InReplay);
            Assert.Same(HomeBase.ReplayHomeBase, BasesManager.CurrentHomeBase);
            Assert.Contains("BattleUi/OpponentGui/LevelnameCombo/NameT: Monkey 1", game.Texts());
            // The panel is set up again for the replayed opponent: its whole hit points, not what the attack left.
            Assert.Contains("BattleUi/OpponentGui/hpAmountText: " + GameState.Opponent.Buildings.Sum(b => b.Template.HullStrength), game.Texts());

            Click("BattleUi/ButtonEndBattle");
            Assert.False(ReplayManager.IsActive() || BattleUi.ActiveInstance.InReplay);
            Assert.True(game.RunUntil(() => BattleGrid.ActiveInstance.transform.Find("Bat L1 (ID: -1)") == null), "the replayed Bat stays");
            Assert.NotNull(Scenes.Find("GuiMain/mainMenu/ButtonWorld"));
        }
    }

    [Fact]
    public void BattleAgainstThePlayerIsAnnounced()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            int iron = GameState.CurrentPlayerIron.TotalFill;
            // The other player, logged in after the game and so ranked below it, attacks and wins while the list is closed.
            using TcpClient other = OtherDevice("other-device");
            Assert.True(game.RunUntil(() => game.Server.Game.Players.Count == 2), "the other device has no player");
            string attacker = game.Server.Game.Players[1].Id;
            foreach (BaseServerCmd cmd in new BaseServerCmd[] { new ServerCmdBattleStart(GameState.Player.DAO._id),
                new ServerCmdBattleEnd("battle1", new Collection<int>(), new Collection<int>(), new byte[] { 1 }, attacker, GameState.Player.DAO._id) })
            {
                byte[] data = SimpleBSON.Dump(cmd.Encode());
                other.GetStream().Write(data, 0, data.Length);
            }
            string lost = StringDB.Get(257).Replace("[NAME]", "Monkey 2").Replace("[RANK]", "2").Replace("[LEVEL]", "3");
            Assert.True(game.RunUntil(() => game.Texts().Contains("/texMesh: " + StringDB.Get(263).Replace("[RANK]", "2") + "\n" + lost)), "no message");
            Assert.Equal("battle1", GameState.ReplayList[0]._id);
            Assert.Contains("GuiMain/mainMenu/NewBattlesMarker/NewBattlesText: 1", game.Texts());
            Click("GuiMain/mainMenu/ButtonBattle");
            Assert.True(game.RunUntil(() => game.Texts().Contains(Entry + "descText: " + lost)), "no battle in the list");
            Assert.DoesNotContain("NewBattlesText", game.Texts());
            game.Restart(); // the loot, a tenth of the iron, has left the beaten player's storages
            Assert.Equal(iron - iron / 10, GameState.CurrentPlayerIron.TotalFill);
            // the winner has taken the beaten player's better rank
            Assert.Equal(2, GameState.Player.DAO.rank);
            Assert.Equal(1, game.Server.Game.Players[1].User["rank"]);
        }
    }
}
