using System;
using System.IO;
using UnityEngine;
using Xunit;

// The base-building jobs, clicked and tapped through the base1 scene against the server stand-in.
[Collection("Game")]
public class BaseTests
{
    const string Layout = "PlanetManager/HomePlanet/PlayerHome/BaseLayout/";
    const string Context = "Gui/BottomRight/BuildingContext(Clone)/";

    static void Touch(string line)
    {
        StringWriter output = new StringWriter();
        Scenes.Touch(line, 0.1f, output);
        Assert.Equal("", output.ToString());
    }

    // Logs in and waits out the camera's intro flight, then taps the building to open its context menu.
    static GameRun Select(string building)
    {
        GameRun game = new GameRun();
        game.RunToBase();
        Wait(game, 3);
        Touch("tap " + Layout + building);
        return game;
    }

    static void Wait(GameRun game, float seconds)
    {
        float end = Time.time + seconds;
        game.RunUntil(() => Time.time > end);
    }

    [Fact]
    public void TappingABuildingOpensItsContextMenu()
    {
        using (GameRun game = Select("Iron Mine L1 (ID: 11)"))
        {
            Assert.Equal(11, BaseGuiContext.ActiveInstance.LastSelection.DAO.id);
            Assert.True(game.RunUntil(() => game.Texts().Contains(Context + "NameCombo/NameT: Iron Mine")), "no context menu");
            Assert.Contains(Context + "LevelupLabelText: " + StringDB.Get(94).ToUpper(), game.Texts());
            Touch("click " + Context + "CloseButton");
            Assert.True(game.RunUntil(() => BuildingContext.ActiveInstance == null), "context menu stays");
        }
    }

    [Fact]
    public void ConstructingABuildingPaysAndPlacesIt()
    {
        using (GameRun game = Select("Construction Center L1 (ID: 6)"))
        {
            int iron = GameState.CurrentPlayerIron.TotalFill;
            Touch("click " + Context + "FunctionButton");
            const string Card = "Gui/BottomRight/WinConstructBuilding(Clone)/scrollContainer/BuildingCardPrefab(Clone)/";
            Assert.Contains(Card + "NameText: Banana Greenhouse", game.Texts());
            Touch("click " + Card + "Buildbutton");
            Touch("click " + Card + "BuildConfirmbutton");
            Assert.True(game.RunUntil(() => GameState.Player.CountBuildingsWithTypeID(BuildingTypes.BananaGreenhouse) == 2), "not built");
            Assert.True(game.RunUntil(() => GameState.CurrentPlayerIron.TotalFill == iron - 100), "not paid");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(293).Replace("[NAME]", "Banana Greenhouse"))), "no message");
        }
    }
}
