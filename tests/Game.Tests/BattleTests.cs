using System.IO;
using UnityEngine;
using Xunit;

// The battle as a player fights it: star map, the first campaign planet, the opponent after the tutorial's, ATTACK.
[Collection("Game")]
public class BattleTests
{
    const string Card = "Gui/BottomRight/WinBattleUnits(Clone)/scrollContainer/UnitCardPrefab(Clone)/Launchbutton";

    static void Click(string path)
    {
        GameRun.Touch("click " + path);
    }

    // From the home base to the second campaign opponent's base (the first was won in the tutorial), with the battle screen up.
    static void OpenCampaignBase(GameRun game)
    {
        game.RunToBase();
        Click("GuiMain/mainMenu/ButtonWorld");
        Planet planet = PlanetManager.Planets.Find(p => p.CampaignIndex == 0);
        Assert.True(game.RunUntil(() => planet.icon.gameObject.activeInHierarchy), "no star map");
        Click("Gui/World/planetInfo(Clone)#4/trigger");
        Assert.True(game.RunUntil(() => game.Texts().Contains("Gui/World/baseIcon(Clone)#9/levelNameCombo/NameT: Pirate 2")), "no campaign bases");
        Click("Gui/World/baseIcon(Clone)#9/trigger");
        Assert.True(game.RunUntil(() => Scenes.Find("BattleUi/StartButton/ButtonStartBattle") != null), "no battle screen");
    }

    static void StartBattle(GameRun game)
    {
        OpenCampaignBase(game);
        Click("BattleUi/StartButton/ButtonStartBattle");
        Assert.True(game.RunUntil(() => BattleManager.BattleID == "battle1"), "no battle started on the server");
        DistanceCamera camera = DistanceCamera.ActiveInstance;
        Assert.True(game.RunUntil(() => camera.CurrentMode == camera.ModeBattle && camera.Distance == camera.ModeBattle.DistanceDefault), "no battle view");
    }

    // Taps the opponent's building and launches the carrier's Bat at it.
    static Unit LaunchAt(GameRun game, Building building)
    {
        Scenes.Touch("tap PlanetManager/CampaignPlanet1/CampaignOpponent 2/BaseLayout/" + building.View.name, 0.1f, TextWriter.Null);
        Unit bat = GameState.FindPlayerUnit(1);
        Click(Card);
        Assert.True(game.RunUntil(() => bat.View != null && bat.View.activeInHierarchy && bat.BattleState.Status == BattleStatus.Active), "the Bat never entered the battle");
        return bat;
    }

    [Fact]
    public void AttackOnACampaignOpponentStartsTheBattle()
    {
        using (GameRun game = new GameRun())
        {
            OpenCampaignBase(game);
            string texts = game.Texts();
            Assert.Contains("BattleUi/OpponentGui/LevelnameCombo/NameT: Pirate 2", texts);
            Assert.Contains("BattleUi/OpponentGui/LootBox/lootIron: 100", texts);

            Click("BattleUi/StartButton/ButtonStartBattle");
            Assert.True(game.RunUntil(() => BattleManager.BattleID == "battle1"), "no battle started on the server");
            Assert.True(BattleUi.ActiveInstance.InBattle);
            Assert.Null(Scenes.Find("BattleUi/StartButton"));
            texts = game.Texts();
            Assert.Contains("UnitCardPrefab(Clone)/NameText: Bat", texts);
            Assert.InRange(BattleUi.ActiveInstance.OpponentGui.Timer.RemainingSeconds, 170f, 179.9f);
            // under three minutes left reads 2:5x:hh, never 3:00 with hundredths
            Assert.Contains("BattleUi/OpponentGui/Timer/timerText: 2:5", texts);
            // the opponent's buildings have no shield: an empty gauge
            Assert.Equal(0f, BattleUi.ActiveInstance.OpponentGui.ShieldGauge.Value);
            Assert.DoesNotContain("BattleUi/OpponentGui/LootBox", texts);
        }
    }

    [Fact]
    public void ShotsAimAtTheTargetsBoxSurface()
    {
        Transform target = new GameObject("Target").transform;
        Vector3 impact = RangeChecks.ProjectPointOnBox(target, new Vector3(10f, 10f, 10f), Vector3.zero, new Vector3(30f, 0f, 30f));
        Assert.Equal(10f, impact.x, 3);
        Assert.Equal(10f, impact.z, 3);
    }

    [Fact]
    public void TapChoosesTheDropZoneAndTheLaunchedUnitJoinsTheBattle()
    {
        using (GameRun game = new GameRun())
        {
            StartBattle(game);
            Vector3 first = BattleGrid.GetAttackPosition();
            Building greenhouse = GameState.Opponent.FindBuilding(10);
            Unit bat = LaunchAt(game, greenhouse);
            Assert.NotEqual(first, BattleGrid.GetAttackPosition());
            Assert.True(Vector3.Distance(greenhouse.View.transform.localPosition, BattleGrid.GetAttackPosition()) <= BaseLayout.CellSize * 2, "the drop zone is not by the tapped building");
            Assert.Same(BattleGrid.ActiveInstance.transform, bat.View.transform.parent);
            Assert.NotNull(Scenes.Find("BattleUi/OpponentGui/BattleCardContainer/UnitCardPrefab(Clone)"));
        }
    }

    [Fact]
    public void BattleIsFoughtOutAndItsLossSyncedToTheServer()
    {
        using (GameRun game = new GameRun())
        {
            StartBattle(game);
            Unit bat = LaunchAt(game, GameState.Opponent.Buildings.Find(b => b.Template.TypeID == BuildingTypes.LaserDefnese));
            // The Bat and the turret fire at each other until the Bat is destroyed, which loses the battle.
            Assert.True(game.RunUntil(() => !BattleUi.ActiveInstance.InBattle), "the battle never ended");
            Assert.Null(bat.View);
            Assert.True(int.Parse(BattleUi.ActiveInstance.OpponentGui.hpAmountText.text) < 6800, "the base took no hit");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(222))), "no lost banner");
            Assert.Equal(0, game.Server.Game.Players[0].Units.Find(u => u["id"] == 1)["hitpoints"].ToInt32());
        }
    }

    [Fact]
    public void EndingTheBattleShowsTheResultAndCollectingReturnsToThePlanet()
    {
        using (GameRun game = new GameRun())
        {
            StartBattle(game);
            Click(Card);
            Click("BattleUi/ButtonEndBattle");
            Assert.False(BattleUi.ActiveInstance.InBattle);
            Assert.True(game.RunUntil(() => Scenes.Find("BattleUi/resultScreen/LootButton") != null), "no result screen");
            Assert.Contains("BattleUi/resultScreen/WinConditionText: " + StringDB.Get(222), game.Texts());

            Click("BattleUi/resultScreen/LootButton");
            Planet planet = PlanetManager.Planets.Find(p => p.CampaignIndex == 0);
            Assert.True(game.RunUntil(() => planet.Homebases[1].Icon.gameObject.activeInHierarchy), "not back on the planet");
            Assert.False(BattleUi.ActiveInstance.gameObject.activeSelf);
            Assert.NotNull(Scenes.Find("GuiMain/mainMenu/ButtonWorld"));
            Assert.Equal(2, GameState.Player.CampaignChapterOpponent);
        }
    }
}
