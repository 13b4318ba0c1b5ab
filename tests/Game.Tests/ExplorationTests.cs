using System;
using System.IO;
using UnityEngine;
using Xunit;

// The crystal-mining jobs: exploring the home planet with probes, buying probes, the crystal loot's XP.
[Collection("Game")]
public class ExplorationTests
{
    const string Context = "Gui/BottomRight/BuildingContext(Clone)/";

    static void Touch(string line)
    {
        StringWriter output = new StringWriter();
        Scenes.Touch(line, 0.1f, output);
        Assert.Equal("", output.ToString());
    }

    static void Wait(GameRun game, float seconds)
    {
        float end = Time.time + seconds;
        game.RunUntil(() => Time.time > end);
    }

    // The player drags the planet round, a step at a time, the way the quality gauge rises, until the probe may go.
    static void TurnToSweetSpot(GameRun game)
    {
        ExplorationScreen screen = ExplorationScreen.ActiveInstance;
        float step = 100;
        while (!screen.ButtonSendProbe.gameObject.activeSelf)
        {
            Assert.True(step > 1, "no sweet spot");
            bool better = false;
            foreach (Vector3 direction in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down })
            {
                float before = screen.QualityGauge.Value;
                Drag(direction * step);
                if (screen.QualityGauge.Value > before)
                {
                    better = true;
                    break;
                }
                Drag(-direction * step);
            }
            step = better ? step : step / 2;
        }
    }

    static void Drag(Vector3 by)
    {
        Vector3 from = new Vector3(Screen.width / 2, Screen.height / 2, 0), to = from + by;
        foreach (Vector3 at in new[] { from, to })
        {
            Input.SimulatePointer(at, true);
            EngineLoop.RunFrame(0.1f);
        }
        Input.SimulatePointer(to, false);
        EngineLoop.RunFrame(0.1f);
        EngineLoop.RunFrame(0.1f);
    }

    [Fact]
    public void ProbeMinesACrystal()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            Wait(game, 3);
            Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Exploration Center L1 (ID: 13)");
            Touch("click " + Context + "FunctionButton");
            Wait(game, 3);
            TurnToSweetSpot(game);
            Console.Error.WriteLine(game.Texts());
            Touch("click ExplorationScreen/ButtonSendProbe");
            Wait(game, 8);
            Console.Error.WriteLine(game.Texts());
            Touch("click ExplorationScreen/CrystalSlotCard(Clone)/Infobutton");
            Wait(game, 3);
            Console.Error.WriteLine(game.Texts());
        }
    }
}
