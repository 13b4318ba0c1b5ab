using System.IO;
using System.Net.Sockets;
using System.Threading;
using Kernys.Bson;
using UnityEngine;
using Xunit;

// A4: the tutorial, for a new player who has not built the resource producers yet.
[Collection("Game")]
public class TutorialTests
{
    [Fact]
    public void NewPlayerIsLedToTheConstructionCenter()
    {
        using (GameRun game = new GameRun())
        {
            // this device's player: a start base without the producers and without crystals (level 1)
            ValueStore.WriteString("deviceUID", "new-player");
            using (TcpClient device = new TcpClient("127.0.0.1", 10000))
            {
                byte[] data = SimpleBSON.Dump(new ServerCmdLogin("new-player", ServerCmdLogin.Type.DeviceID).Encode());
                device.GetStream().Write(data, 0, data.Length);
                Assert.True(SpinWait.SpinUntil(() => game.Server.Game.Players.Count == 1, 5000));
            }
            lock (game.Server.Game)
            {
                game.Server.Game.Players[0].Buildings.RemoveAll(b => b["building_ref"].ToInt32() / 100 >= 10 && b["building_ref"].ToInt32() / 100 <= 12);
                game.Server.Game.Players[0].Stacks.Clear();
            }
            game.RunToBase();
            Assert.True(game.RunUntil(() => game.Texts().Contains("Tutorial/Description/texMesh: " + StringDB.Get(320))), "no introduction");
            Assert.Null(Scenes.Find("GuiMain/mainMenu"));
            Scenes.Touch("click Tutorial/NextButton", 0.1f, TextWriter.Null);
            Assert.True(game.RunUntil(() => game.Texts().Contains("Tutorial/Description/texMesh: " + StringDB.Get(321))), "no pointer to the center");
            Scenes.Touch("click Gui/Center/ClickMarker/visuals", 0.1f, TextWriter.Null);
            Assert.True(game.RunUntil(() => game.Texts().Contains("Tutorial/Description/texMesh: " + StringDB.Get(322))), "no build step");
            Assert.Contains("BuildingContext(Clone)/NameCombo/NameT: " + GameState.Player.FindFirstBuildingOfType(BuildingTypes.ConstructionCenter).Template.Name, game.Texts());
        }
    }
}
