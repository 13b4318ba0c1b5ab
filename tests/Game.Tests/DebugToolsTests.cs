using System;
using UnityEngine;
using Xunit;

// The debug tools base1 holds as a development build does, and an editor tool dropped into the running game.
[Collection("Game")]
public class DebugToolsTests
{
    const string Tools = "DebugTools/";

    // A tool on an object of its own, set up before it wakes as the inspector would have.
    static T Tool<T>(Action<T> setup) where T : MonoBehaviour
    {
        GameObject tool = new GameObject(typeof(T).Name);
        tool.SetActive(false);
        T behaviour = tool.AddComponent<T>();
        setup(behaviour);
        tool.SetActive(true);
        return behaviour;
    }

    [Fact]
    public void HudToolsShowTheFrameRateAndTheCameraAngles()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Wait(3); // the intro flight
            string texts = game.Texts();
            Assert.Contains(Tools + "FPSDisplay/fpsText: 10 HZ", texts);
            Assert.Contains(Tools + "DataHud/yawText: " + (int)DistanceCamera.ActiveInstance.Yaw + "°", texts);
            Assert.Contains(Tools + "DataHud/pitchText: " + (int)DistanceCamera.ActiveInstance.targetPitch + "°", texts);
        }
    }

    [Fact]
    public void TogglerHidesAndShowsTheReadouts()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            GameRun.Touch("click " + Tools + "GameobjectToggler/butt");
            Assert.DoesNotContain(Tools + "FPSDisplay", game.Texts());
            Assert.DoesNotContain(Tools + "DataHud", game.Texts());
            GameRun.Touch("click " + Tools + "GameobjectToggler/butt");
            Assert.Contains(Tools + "DataHud/yawText", game.Texts());
        }
    }

    [Fact]
    public void BuyButtonBuildsOnTheFirstFreeCell()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            int count = GameState.Player.Buildings.Count;
            string name = TemplateDB.GetBuildingTemplateByType(41, 1).Name;
            Assert.Contains(Tools + "BuyBuilding41/TextField: " + name, game.Texts());
            Assert.DoesNotContain("Exception", GameRun.ErrorLog(() => // no build window is open
            {
                GameRun.Touch("click " + Tools + "BuyBuilding41");
                Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(293).Replace("[NAME]", name))), "not built");
            }));
            Assert.Equal(count + 1, game.Server.Game.Players[0].Buildings.Count);
            Assert.Equal(count + 1, GameState.Player.Buildings.Count);
        }
    }

    [Fact]
    public void StashButtonsPushTheSelectedBuildingAndPopItBack()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Wait(3); // the intro flight
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Oxygen Converter L1 (ID: 12)");
            GameRun.Touch("click " + Tools + "StashPush");
            // a pop before the server's answer waits for it
            Assert.DoesNotContain("Exception", GameRun.ErrorLog(() => GameRun.Touch("click " + Tools + "StashPop")));
            Assert.True(game.RunUntil(() => GameState.GetStashedCount() == 1 && !GameState.IsPendingResponse(12)), "not stashed");
            Assert.True(game.Server.Game.Players[0].Buildings.Exists(b => b["id"] == 12 && b["pos"] < 0));
            GameRun.Touch("click " + Tools + "StashPop");
            Assert.True(game.RunUntil(() => GameState.GetStashedCount() == 0 && !GameState.IsPendingResponse(12)), "not back");
            Assert.True(game.Server.Game.Players[0].Buildings.Exists(b => b["id"] == 12 && b["pos"] >= 0));
        }
    }

    [Fact]
    public void StashButtonsLeaveABuildingWhereTheServerDeniesItsMove()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Wait(3); // the intro flight
            GameServer.Player player = game.Server.Game.Players[0];
            MongoDB.Bson.BsonDocument converter = player.Buildings.Find(b => b["id"] == 12);
            lock (game.Server.Game) { player.Buildings.Remove(converter); } // the server denies a move of a building it does not hold
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Oxygen Converter L1 (ID: 12)");
            GameRun.Touch("click " + Tools + "StashPush");
            Assert.Equal(1, GameState.GetStashedCount());
            Assert.True(game.RunUntil(() => !GameState.IsPendingResponse(12)), "no answer");
            Assert.Equal(0, GameState.GetStashedCount()); // back in the base, out of the stash
            Assert.Equal(12, GameState.PlayerBaseLayout.GetAt(GameState.FindPlayerBuilding(12).CellIndex).DAO.id);
            lock (game.Server.Game) { player.Buildings.Add(converter); }
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Oxygen Converter (ID: 12)");
            GameRun.Touch("click " + Tools + "StashPush");
            Assert.True(game.RunUntil(() => GameState.GetStashedCount() == 1 && !GameState.IsPendingResponse(12)), "not stashed");
            lock (game.Server.Game) { player.Buildings.Remove(converter); }
            GameRun.Touch("click " + Tools + "StashPop");
            Assert.True(game.RunUntil(() => !GameState.IsPendingResponse(12)), "no answer");
            Assert.Equal(1, GameState.GetStashedCount()); // still stashed
            Assert.True(GameState.FindPlayerBuilding(12).CellIndex < 0);
        }
    }

    [Fact]
    public void ZipEditorToolDownloadsTheStaticData()
    {
        using (GameRun game = new GameRun())
        {
            BSONZipFile zip = Tool<BSONZipFile>(t => t.language = "en");
            BSONFile file = Tool<BSONFile>(t => t.language = "en");
            Assert.True(game.RunUntil(() => zip.isDone && file.isDone), "no download");
            Assert.NotEmpty(zip.staticDataFile.buildings);
            Assert.Equal(zip.staticDataFile.buildings.Count, file.staticDataFile.buildings.Count);
        }
    }
}
