using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The base-building jobs, clicked and tapped through the base1 scene against the server stand-in.
[Collection("Game")]
public class BaseTests
{
    const string Layout = "PlanetManager/HomePlanet/PlayerHome/BaseLayout/";
    const string Context = "Gui/BottomRight/BuildingContext(Clone)/";

    // Logs in and waits out the camera's intro flight, then taps the building to open its context menu.
    static GameRun Select(string building)
    {
        GameRun game = new GameRun();
        game.RunToBase();
        game.Wait(3);
        GameRun.Touch("tap " + Layout + building);
        return game;
    }

    [Fact]
    public void TappingABuildingOpensItsContextMenu()
    {
        using (GameRun game = Select("Iron Mine L1 (ID: 11)"))
        {
            Assert.Equal(11, BaseGuiContext.ActiveInstance.LastSelection.DAO.id);
            Assert.True(game.RunUntil(() => game.Texts().Contains(Context + "NameCombo/NameT: Iron Mine")), "no context menu");
            Assert.Contains(Context + "LevelupLabelText: " + StringDB.Get(94).ToUpper(), game.Texts());
            GameRun.Touch("click " + Context + "CloseButton");
            Assert.True(game.RunUntil(() => BuildingContext.ActiveInstance == null), "context menu stays");
        }
    }

    [Fact]
    public void TappingADefenseBuildingOpensAndClosesItsContext()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            GameRun.Touch("click DebugTools/BuyBuilding41");
            Assert.True(game.RunUntil(() => GameState.FindPlayerBuilding(100) != null), "no Laser Defense");
            game.Wait(3);
            Assert.DoesNotContain("Exception", GameRun.ErrorLog(() =>
            {
                GameRun.Touch("tap " + Layout + "Laser Defense (ID: 100)");
                Assert.True(game.RunUntil(() => game.Texts().Contains(Context + "NameCombo/NameT: Laser Defense")), "no context menu");
                GameRun.Touch("click " + Context + "CloseButton");
                Assert.True(game.RunUntil(() => BuildingContext.ActiveInstance == null), "context menu stays");
            }));
        }
    }

    [Fact]
    public void ConstructingABuildingPaysAndPlacesIt()
    {
        using (GameRun game = Select("Construction Center L1 (ID: 6)"))
        {
            int iron = GameState.CurrentPlayerIron.TotalFill;
            GameRun.Touch("click " + Context + "FunctionButton");
            const string Card = "Gui/BottomRight/WinConstructBuilding(Clone)/scrollContainer/BuildingCardPrefab(Clone)#1/";
            Assert.Contains(Card + "NameText: Banana Storage", game.Texts()); // the producers: one each until the main reactor's level 2
            GameRun.Touch("click " + Card + "Buildbutton");
            GameRun.Touch("click " + Card + "BuildConfirmbutton");
            Assert.True(game.RunUntil(() => GameState.Player.CountBuildingsWithTypeID(BuildingTypes.BananaStorage) == 2), "not built");
            Assert.True(game.RunUntil(() => GameState.CurrentPlayerIron.TotalFill == iron - 100), "not paid");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(293).Replace("[NAME]", "Banana Storage"))), "no message");
        }
    }

    [Fact]
    public void UpgradingABuildingPaysEachResourceThenEnergy()
    {
        using (GameRun game = Select("Main Reactor L1 (ID: 1)"))
        {
            GameRun.Touch("click " + Context + "LevelupButton");
            Assert.Contains("WinLevelupBuilding(Clone)/winSubTitle: " + StringDB.Get(119).Replace("[LEVEL]", "2"), game.Texts());
            // A tap on each row in turn, bananas, oxygen, iron and last the energy.
            UpgradeActionPrefab[] rows = WinLevelupBuilding.ActiveInstance.GetComponentsInChildren<UpgradeActionPrefab>();
            for (int index = 0; index < rows.Length; index++)
            {
                GameRun.Touch("click Gui/BottomRight/WinLevelupBuilding(Clone)/ActionPrefab(Clone)#" + (index + 1));
                Assert.True(game.RunUntil(() => rows[index].isDone || GameState.Player.MainReactor.Template.Level == 2), "row not paid");
            }
            Assert.Equal(2, GameState.Player.MainReactor.Template.Level);
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(294).Replace("[NAME]", "Main Reactor").Replace("[LEVEL]", "2"))), "no message");
        }
    }

    [Fact]
    public void InfoShowsTheDescriptionAndStats()
    {
        using (GameRun game = Select("Iron Mine L1 (ID: 11)"))
        {
            GameRun.Touch("click " + Context + "InfoButton");
            const string Info = "Gui/BottomRight/WinInfoBuilding(Clone)/";
            string texts = game.Texts();
            Assert.Contains(Info + "Description: " + GameState.FindPlayerBuilding(11).Template.Description, texts);
            Assert.Contains(Info + "StatComboPosition/StatCombo(Clone)/StatPrefab(Clone)#3/StatAmount: 800", texts);
            GameRun.Touch("click " + Info + "CloseButton");
            Assert.DoesNotContain(Info, game.Texts());
        }
    }

    [Fact]
    public void CollectingMovesProductionIntoTheStorage()
    {
        using (GameRun game = Select("Banana Greenhouse L1 (ID: 10)"))
        {
            GameRun.Touch("click " + Context + "FunctionButton");
            const string Reap = "Gui/BottomRight/WinReapBuilding(Clone)/";
            Assert.Contains(Reap + "fillMaxText: max. 800", game.Texts());
            int bananas = GameState.CurrentPlayerBanana.TotalFill;
            GameRun.Touch("click " + Reap + "Collectible1/trigger");
            GameRun.Touch("click " + Reap + "Collectible2/trigger");
            Assert.True(game.RunUntil(() => GameState.CurrentPlayerBanana.TotalFill == bananas + 200), "not collected");
            Assert.True(GameState.FindPlayerBuilding(10).ResourceAmount < 400);
        }
    }

    [Fact]
    public void RefillingBuysResourcesWithPowerCores()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            int bananas = GameState.CurrentPlayerBanana.TotalFill, cores = GameState.Player.DAO.powerCore;
            GameRun.Touch("click PlayerStats/BananaButt");
            WinResourceMissingNew window = WinResourceMissingNew.ActiveInstance;
            window.FillBar.Value = window.FillBar.minValue + 0.5f; // the player drags the slider to about 2500, past the first tier
            int amount = int.Parse(window.DiffRight.text.Substring(1)), cost = GameState.GetPremiumCost(Currencies.Banana, amount);
            Assert.Contains("WinResourceMissingNew(Clone)/ActionLabel: " + StringDB.Get(252).Replace("[COST]", cost.ToString()).Replace("[AMOUNT]", amount.ToString())
                .Replace("[RESOURCE]", StringDB.getStringForResource(Currencies.Banana)), game.Texts());
            GameRun.Touch("click Gui/Center/WinResourceMissingNew(Clone)/ActionButton");
            Assert.True(game.RunUntil(() => GameState.CurrentPlayerBanana.TotalFill == bananas + amount), "not bought");
            Assert.Equal(cores - cost, GameState.Player.DAO.powerCore);
            Assert.Equal(cores - cost, game.Server.Game.Players[0].User["powerCore"].ToInt32());
        }
    }

    [Fact]
    public void AMissingResourceAskedForTwiceIsBoughtOnce()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Server.Game.Players[0].Buildings.Find(b => b["building_ref"] == 2001)["fill_level"] = 50; // the bananas spent
            game.Restart();
            game.Wait(3);
            GameRun.Touch("tap " + Layout + "Main Reactor L1 (ID: 1)");
            GameRun.Touch("click " + Context + "LevelupButton");
            // the bananas row, clicked again while the refill window it opened is still open
            GameRun.Touch("click Gui/BottomRight/WinLevelupBuilding(Clone)/ActionPrefab(Clone)#1");
            GameRun.Touch("click Gui/BottomRight/WinLevelupBuilding(Clone)/ActionPrefab(Clone)#1");
            int cores = GameState.Player.DAO.powerCore, cost = GameState.GetPremiumCost(Currencies.Banana, 50);
            GameRun.Touch("click Gui/Center/WinResourceMissingNew(Clone)/ActionButton");
            UpgradeActionPrefab bananas = WinLevelupBuilding.ActiveInstance.GetComponentsInChildren<UpgradeActionPrefab>()[0];
            Assert.True(game.RunUntil(() => bananas.isDone), "row not paid");
            game.Wait(1);
            Assert.Equal(cores - cost, game.Server.Game.Players[0].User["powerCore"].ToInt32());
        }
    }

    [Fact]
    public void ATransformerPackNeedsEightHundredCoresAndSpeedsProductionUp()
    {
        using (GameRun game = Select("Transformer L1 (ID: 14)"))
        {
            GameRun.Touch("click " + Context + "InfoButton");
            Assert.Contains("StatCombo(Clone)/StatPrefab(Clone)#3/StatAmount: 50 %", game.Texts()); // its production buff
            GameRun.Touch("click " + Context + "InfoButton");
            GameRun.Touch("click " + Context + "FunctionButton");
            const string Pack = "Gui/BottomRight/WinTrafo(Clone)/PackButton";
            Assert.Contains("WinTrafo(Clone)/Subtitle: " + StringDB.Get(371), game.Texts());
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.Equal(0f, GameState.Player.GetBuffValue(GameState.FindPlayerBuilding(11), Properties.ResourceRate));
            GameRun.Touch("click " + Pack);
            Assert.True(game.RunUntil(() => !player.User["trafo_end"].IsBsonNull), "no pack");
            Assert.Equal(1200, player.User["powerCore"].ToInt32());
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/CoreText: 1200")), "the HUD keeps the cores");
            // the pack's hour of +50 % production for the Iron Mine, and the transformer's marker on
            Assert.InRange(GameState.Player.GetRemainingGlobalBuffSeconds(Properties.ResourceRate), 3590u, 3600u);
            Assert.Equal(0.5f, GameState.Player.GetBuffValue(GameState.FindPlayerBuilding(11), Properties.ResourceRate));
            Assert.True(GameState.FindPlayerBuilding(14).View.GetComponent<BuildingView>().marker.TrafoOn.gameObject.activeSelf);
            GameState.Player.DAO.powerCore = 799; // one short: the payment window instead
            GameRun.Touch("click " + Pack);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<WinPayment>());
            game.Restart(); // the buff runs on after a new login
            Assert.InRange(GameState.Player.GetRemainingGlobalBuffSeconds(Properties.ResourceRate), 3580u, 3600u);
            // 100 s of the Iron Mine's production at the server, 1.5 a second: collecting two packs of 100 gains the 150
            MongoDB.Bson.BsonDocument mine = player.Buildings.Find(b => b["id"] == 11);
            lock (game.Server.Game) { mine["fill_level"] = 0; mine["production_start"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 100; }
            int iron = GameState.CurrentPlayerIron.TotalFill;
            game.Wait(3);
            GameRun.Touch("tap " + Layout + "Iron Mine L1 (ID: 11)");
            GameRun.Touch("click " + Context + "FunctionButton");
            GameRun.Touch("click Gui/BottomRight/WinReapBuilding(Clone)/Collectible1/trigger");
            GameRun.Touch("click Gui/BottomRight/WinReapBuilding(Clone)/Collectible2/trigger");
            Assert.True(game.RunUntil(() => GameState.CurrentPlayerIron.TotalFill >= iron + 150), "not the boosted amount");
            Assert.InRange(GameState.CurrentPlayerIron.TotalFill - iron, 150, 170);
        }
    }

    [Fact]
    public void LayoutModeMovesADraggedBuildingToAFreeCell()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Wait(3);
            GameRun.Touch("click GuiMain/mainMenu/ButtonLayout");
            game.Wait(3);
            Assert.True(BaseConstruction.ActiveInstance.enabled);
            BaseLayout layout = GameState.PlayerBaseLayout;
            Vector3 to = Camera.main.WorldToScreenPoint(layout.transform.position + BaseLayout.PositionFromIndex(24));
            GameRun.Touch("drag " + Layout + "Banana Storage L1 (ID: 7) " + to.x.ToString(CultureInfo.InvariantCulture) + " " + to.y.ToString(CultureInfo.InvariantCulture));
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.True(game.RunUntil(() => player.Buildings.Find(b => b["id"] == 7)["pos"] == 24), "not moved");
            Assert.Equal(7, layout.GetAt(24).DAO.id);
            GameRun.Touch("drag " + Layout + "Banana Storage L1 (ID: 7) " + Layout + "Banana Greenhouse L1 (ID: 10)");
            Assert.True(game.RunUntil(() => player.Buildings.Find(b => b["id"] == 7)["pos"] == 33 && player.Buildings.Find(b => b["id"] == 10)["pos"] == 24), "not swapped");
            Assert.Equal(10, layout.GetAt(24).DAO.id);
        }
    }
}
