using System;
using System.IO;
using UnityEngine;
using Xunit;

// The debug and editor tools a scene can hold, dropped into the running game.
[Collection("Game")]
public class DebugToolsTests
{

    // A tool on an object of its own, set up before it wakes as the inspector would have.
    static T Tool<T>(Action<T> setup, params Type[] components) where T : MonoBehaviour
    {
        GameObject tool = new GameObject(typeof(T).Name);
        tool.SetActive(false);
        foreach (Type component in components)
        {
            tool.AddComponent(component);
        }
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
            FPSDisplay fps = Tool<FPSDisplay>(t => { });
            DataHud hud = Tool<DataHud>(t => { });
            for (int frame = 0; frame < 3; frame++)
            {
                EngineLoop.RunFrame(0.1f);
            }
            Assert.Equal("10 HZ", fps.fpsText.text);
            Assert.Equal((int)DistanceCamera.ActiveInstance.Yaw + "°", hud.yawText.text);
            Assert.Equal((int)DistanceCamera.ActiveInstance.targetPitch + "°", hud.pitchText.text);
        }
    }

    [Fact]
    public void TogglerSwitchesItsObjects()
    {
        EngineLoop.Reset();
        GameObject shown = new GameObject("Shown"), hidden = new GameObject("Hidden");
        hidden.SetActive(false);
        GameobjectToggler toggler = Tool<GameobjectToggler>(t => t.toggleObjects = new[] { shown, hidden });
        EngineLoop.RunFrame(0.1f);
        GameRun.Touch("click GameobjectToggler/butt");
        Assert.False(shown.activeSelf);
        Assert.True(hidden.activeSelf);
        EngineLoop.Reset();
    }

    [Fact]
    public void BuyButtonBuildsOnTheFirstFreeCell()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            int count = GameState.Player.Buildings.Count;
            DebugButtonBuyBuiding button = Tool<DebugButtonBuyBuiding>(t => t.TypeID = 41, typeof(tk2dUIItem));
            Assert.Equal(TemplateDB.GetBuildingTemplateByType(41, 1).Name, button.TextField.text);
            GameRun.Touch("click DebugButtonBuyBuiding");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(293).Replace("[NAME]", button.TextField.text))), "not built");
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
            float end = Time.time + 3;
            game.RunUntil(() => Time.time > end); // the intro flight
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Oxygen Converter L1 (ID: 12)");
            Tool<DebugBuildingStashButton>(t => t.StashMode = DebugBuildingStashButton.Mode.Push, typeof(tk2dUIItem)).name = "Push";
            Tool<DebugBuildingStashButton>(t => t.StashMode = DebugBuildingStashButton.Mode.Pop, typeof(tk2dUIItem)).name = "Pop";
            GameRun.Touch("click Push");
            Assert.True(game.RunUntil(() => GameState.GetStashedCount() == 1 && !GameState.IsPendingResponse(12)), "not stashed");
            Assert.True(game.Server.Game.Players[0].Buildings.Exists(b => b["id"] == 12 && b["pos"] < 0));
            GameRun.Touch("click Pop");
            Assert.True(game.RunUntil(() => GameState.GetStashedCount() == 0 && !GameState.IsPendingResponse(12)), "not back");
            Assert.True(game.Server.Game.Players[0].Buildings.Exists(b => b["id"] == 12 && b["pos"] >= 0));
        }
    }

    [Fact]
    public void ZipEditorToolDownloadsTheStaticData()
    {
        using (GameRun game = new GameRun())
        {
            BSONZipFile zip = Tool<BSONZipFile>(t => t.language = "en");
            Assert.True(game.RunUntil(() => zip.isDone), "no download");
            Assert.NotEmpty(zip.staticDataFile.buildings);
        }
    }
}
