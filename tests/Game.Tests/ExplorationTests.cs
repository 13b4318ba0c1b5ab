using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The crystal-mining jobs: exploring the home planet with a probe, buying probes, the mined crystal's XP.
[Collection("Game")]
public class ExplorationTests
{
    const string Screen = "ExplorationScreen/";

    // Logs in (the probes used up first, where asked), taps the Exploration Center and opens the planet's scan.
    static GameRun Explore(bool probesUsedUp = false)
    {
        GameRun game = new GameRun();
        game.RunToBase();
        if (probesUsedUp)
        {
            game.Server.Game.Players[0].User["crystal_mining_pos"] = GameState.Player.DAO.crystal_mining_pos = 3;
        }
        game.Wait(3);
        GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Exploration Center L1 (ID: 13)");
        GameRun.Touch("click Gui/BottomRight/BuildingContext(Clone)/FunctionButton");
        game.Wait(3);
        return game;
    }

    // The player turns the planet to the sweet spot, sends a probe and taps the crystal it brings back.
    static void MineACrystal(GameRun game)
    {
        TurnToSweetSpot();
        GameRun.Touch("click " + Screen + "ButtonSendProbe");
        const string Card = Screen + "CrystalSlotCard(Clone)/Infobutton";
        Assert.True(game.RunUntil(() => Scenes.Find(Card) != null), "no crystal");
        GameRun.Touch("click " + Card);
    }

    // Drags the planet round a step at a time the way the quality gauge rises, until the probe may go.
    static void TurnToSweetSpot()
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
                better = screen.QualityGauge.Value > before;
                if (better)
                {
                    break;
                }
                Drag(-direction * step);
            }
            step = better ? step : step / 2;
        }
    }

    // Press, move, let go, and a frame for the scan to see the turned planet; frames paced as GameRun's.
    static void Drag(Vector3 by)
    {
        Vector3 from = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        for (int frame = 0; frame < 4; frame++)
        {
            Input.SimulatePointer(frame == 0 ? from : from + by, frame < 2);
            EngineLoop.RunFrame(0.1f);
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void AProbeSentToTheSweetSpotMinesACrystal()
    {
        using (GameRun game = Explore())
        {
            GameServer.Player player = game.Server.Game.Players[0];
            int value = GameState.Player.CalculateCrystalValue(), stacks = player.Stacks.Sum(s => s["amount"].ToInt32());
            Assert.Contains(Screen + "MiningCounter: 3", game.Texts());
            MineACrystal(game);
            Assert.Equal(value + 1, GameState.Player.CalculateCrystalValue());
            Assert.Equal(stacks + 1, player.Stacks.Sum(s => s["amount"].ToInt32()));
            string texts = game.Texts();
            Assert.Contains(Screen + "MiningCounter: 2", texts);
            Assert.Contains("PlayerStats/XPDiff: + 1", texts);
        }
    }

    [Fact]
    public void ClosedBeforeTheZoomEndsTheScanStaysOff()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Wait(3);
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/Exploration Center L1 (ID: 13)");
            GameRun.Touch("click Gui/BottomRight/BuildingContext(Clone)/FunctionButton");
            GameRun.Touch("click " + Screen + "CloseButton");
            game.Wait(3); // the zoom's time is out
            Assert.False(ExplorationScreen.ActiveInstance.Miner.gameObject.activeSelf);
            Assert.False(ExplorationScreen.ActiveInstance.ScanDescription.activeSelf);
        }
    }

    [Fact]
    public void BuyingProbesNeedsAHundredCores()
    {
        using (GameRun game = Explore(true))
        {
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.Contains(Screen + "MiningCounter: 0", game.Texts());
            player.User["powerCore"] = GameState.Player.DAO.powerCore = 99; // as spent: one short, the payment window instead
            GameRun.Touch("click " + Screen + "ButtonBuyProbes");
            Assert.NotNull(Object.FindObjectOfType<WinPayment>());
            player.User["powerCore"] = GameState.Player.DAO.powerCore = 100;
            GameRun.Touch("click " + Screen + "ButtonBuyProbes");
            Assert.True(game.RunUntil(() => game.Texts().Contains(Screen + "MiningCounter: 3")), "no probes");
            Assert.Equal(0, player.User["powerCore"].ToInt32());
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/CoreText: 0")), "the HUD keeps the cores");
            Assert.Equal(6, player.User["crystal_mining_quality_size"].ToInt32());
        }
    }

    [Fact]
    public void TheThirdMinedCrystalLevelsThePlayerUp()
    {
        using (GameRun game = Explore())
        {
            Assert.Equal(3, GameState.Player.CalculateLevel());
            for (int probe = 0; probe < 3; probe++)
            {
                MineACrystal(game);
            }
            string texts = game.Texts();
            Assert.Contains("PlayerStats/LevelText: 4", texts);
            Assert.Contains("PlayerStats/LevelupScreen/levelText: - 4 -", texts);
            Assert.Contains("PlayerStats/LevelupScreen/descText: " + StringDB.Get(212).ToUpper(), texts);
            Assert.NotNull(Scenes.Find(Screen + "ButtonBuyProbes"));
        }
    }
}
