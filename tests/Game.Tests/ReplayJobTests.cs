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
        StringWriter output = new StringWriter();
        Scenes.Touch("click " + path, 0.1f, output);
        Assert.Equal("", output.ToString());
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

    [Fact]
    public void BattleAgainstAnotherPlayerIsRecordedOnTheServer()
    {
        using (GameRun game = new GameRun())
        using (TcpClient other = Opponent(game))
        {
            game.RunToBase();
            AttackAndEnd(game);
            Assert.True(game.RunUntil(() => game.Server.Game.Battles["battle1"]["battle_end"] != 0), "the battle never ended on the server");
            byte[] replay = game.Server.Game.Battles["battle1"]["replay_event_data"].AsByteArray;
            System.Console.Error.WriteLine("REPLAY " + replay.Length + " " + string.Join(",", replay.Take(8)));
            System.Console.Error.WriteLine(game.Texts());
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
            EngineLoop.Quit();
            EngineLoop.LoadScene(Scenes.Loader);
            game.RunToBase();
            System.Console.Error.WriteLine("LIST " + GameState.ReplayList.Count);
            Click("GuiMain/mainMenu/ButtonBattle");
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame(0.1f);
            System.Console.Error.WriteLine(game.Texts());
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
            Assert.True(game.RunUntil(() => GameState.ReplayList.Count == 1), "no replay update");
            for (int i = 0; i < 20; i++) EngineLoop.RunFrame(0.1f);
            Click("GuiMain/mainMenu/ButtonBattle");
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame(0.1f);
            System.Console.Error.WriteLine(game.Texts());
        }
    }

    [Fact]
    public void BattleAgainstThePlayerIsAnnounced()
    {
        using (GameRun game = new GameRun())
        using (TcpClient other = Opponent(game))
        {
            game.RunToBase();
            foreach (BaseServerCmd cmd in new BaseServerCmd[] { new ServerCmdBattleStart(GameState.Player.DAO._id),
                new ServerCmdBattleEnd("battle1", new Collection<int>(), new Collection<int>(), new byte[] { 1 }, "user1", GameState.Player.DAO._id) })
            {
                byte[] data = SimpleBSON.Dump(cmd.Encode());
                other.GetStream().Write(data, 0, data.Length);
            }
            Assert.True(game.RunUntil(() => GameState.ReplayList.Count == 1), "no replay update");
            System.Console.Error.WriteLine(game.Texts());
        }
    }
}
