using System.IO;
using UnityEngine;
using Xunit;

// The unit jobs, clicked and tapped through the base1 scene against the server stand-in.
[Collection("Game")]
public class UnitTests
{
    public const string Context = "Gui/BottomRight/BuildingContext(Clone)/";

    // Logs in, waits out the camera's intro flight, taps the first building of the type and opens its function (or another button).
    public static GameRun Open(System.Func<int> buildingType, string button = "FunctionButton")
    {
        GameRun game = new GameRun();
        game.RunToBase();
        game.RunUntil(() => Camera.main.transform.position.y > 199.9f);
        Transform view = GameState.Player.FindFirstBuildingOfType(buildingType()).View.transform;
        GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/" + view.name);
        GameRun.Touch("click " + Context + button);
        return game;
    }

    [Fact]
    public void BuyingAUnitPaysAndPutsItInTheHangar()
    {
        using (GameRun game = Open(() => BuildingTypes.Shipyard))
        {
            const string Card = "Gui/BottomRight/WinConstructUnit(Clone)/scrollContainer/UnitCardPrefab(Clone)#1/";
            Assert.Contains(Card + "NameText: Bat", game.Texts());
            GameRun.Touch("click " + Card + "Infobutton");
            Assert.Contains("Gui/BottomRight/UnitInfo(Clone)/statComboPosition/StatCombo(Clone)/StatPrefab(Clone)#1/StatLabel: " + StringDB.getPropertyString(Properties.Hitpoints), game.Texts());
            GameRun.Touch("click Gui/BottomRight/UnitInfo(Clone)/CloseButton");
            GameRun.Touch("click " + Card + "Buildbutton");
            GameRun.Touch("click " + Card + "BuildConfirmbutton");
            Assert.True(game.RunUntil(() => GameState.Player.Units.Count == 3), "not bought");
            Unit bat = GameState.Player.Units[2];
            Assert.Equal(GameState.Player.FindFirstBuildingOfType(BuildingTypes.Hangar).DAO.id, bat.DAO.building_ref);
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/IronText: 970")), "not paid");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(293).Replace("[NAME]", "Bat"))), "no message");
        }
    }

    [Fact]
    public void PressingTheShopButtonAgainFadesTheUnitShopOut()
    {
        using (GameRun game = Open(() => BuildingTypes.Shipyard))
        {
            GameRun.Touch("click " + Context + "FunctionButton");
            Assert.True(game.RunUntil(() => !WinConstructUnit.ActiveInstance.gameObject.activeSelf), "shop stays open");
        }
    }

    const string Fleet = "Gui/BottomRight/WinHangar(Clone)/";
    const string HangarCard = Fleet + "HangarSlotDeck/DeckPrefab(Clone)/CardPrefab(Clone)/Infobutton";
    const string CarrierCard = Fleet + "CarrierSlotDecks/DeckPrefab(Clone)/CardPrefab(Clone)/Infobutton";

    [Fact]
    public void ScrappingAUnitRemovesItAndRefundsHalf()
    {
        using (GameRun game = Open(() => BuildingTypes.Hangar))
        {
            GameRun.Touch("click " + HangarCard);
            GameRun.Touch("click " + Fleet + "rightTransform/UnitContext/Trashbutton");
            Assert.Contains(Fleet + "rightTransform/UnitContext/TrashPopup/trashresourceOne/amountText: 20", game.Texts());
            GameRun.Touch("click " + Fleet + "rightTransform/UnitContext/TrashPopup/TrashConfirmButton");
            Assert.True(game.RunUntil(() => GameState.Player.Units.Count == 1), "not scrapped");
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/IronText: 1020")), "no refund");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(269))), "no message");
            Assert.DoesNotContain(HangarCard, game.Texts());
        }
    }

    [Fact]
    public void UpgradingAUnitPaysEachResourceThenEnergy()
    {
        using (GameRun game = Open(() => BuildingTypes.Hangar))
        {
            Unit bat = GameState.Player.Units[0];
            TemplateDB.GetNextLevelUnitTemplate(bat.Template).CostJewels = 10; // a level that also costs power cores
            GameRun.Touch("click " + CarrierCard);
            GameRun.Touch("click " + Fleet + "leftTransform/UnitContext/LevelupButton");
            // The rows share a name: a tap on each in turn, bananas, oxygen, iron, power cores and last the energy.
            foreach (UpgradeActionPrefab row in WinHangar.ActiveInstance.GetComponentsInChildren<UpgradeActionPrefab>())
            {
                row.GetComponent<tk2dUIItem>().SimulateClick();
                Assert.True(game.RunUntil(() => row.isDone || bat.Template.Level == 2), "row not paid");
            }
            Assert.Equal(2, bat.Template.Level);
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/OxygenText: 950")), "not paid");
            Assert.Contains("PlayerStats/CoreText: 1990", game.Texts());
            Assert.Contains(CarrierCard.Replace("Infobutton", "unitInfo/LevelText: 2"), game.Texts());
        }
    }

    // The carrier is gone and its Bat still names it: the base loads and the hangar window shows the hangar's Lemur.
    [Fact]
    public void WithoutACarrierTheHangarStillOpens()
    {
        using (GameRun game = new GameRun())
        {
            game.RunToBase();
            game.Server.Game.Players[0].Buildings.RemoveAll(b => b["id"] == GameState.Player.SpaceCarrier.ID);
            game.Restart();
            game.RunUntil(() => Camera.main.transform.position.y > 199.9f);
            GameRun.Touch("tap PlanetManager/HomePlanet/PlayerHome/BaseLayout/" + GameState.Player.FindFirstBuildingOfType(BuildingTypes.Hangar).View.transform.name);
            GameRun.Touch("click " + Context + "FunctionButton");
            Assert.Contains(HangarCard.Replace("Infobutton", "unitInfo/LevelText: 1"), game.Texts());
        }
    }

    // The Bat in the carrier as a fight left it: 80 of its 100 hit points, on the server and in the client.
    static Unit DamagedBat(GameRun game)
    {
        game.Server.Game.Players[0].Units[0]["hitpoints"] = 80;
        Unit bat = GameState.Player.Units[0];
        bat.DAO.hitpoints = 80;
        bat.SetData(bat.DAO);
        return bat;
    }

    [Fact]
    public void RepairingAUnitPaysEnergyPerMissingHitpoint()
    {
        using (GameRun game = Open(() => BuildingTypes.Hangar))
        {
            Unit bat = DamagedBat(game);
            int energy = GameState.Player.MainReactor.ResourceAmount;
            GameRun.Touch("click " + CarrierCard);
            GameRun.Touch("click " + Fleet + "leftTransform/UnitContext/Repairbutton");
            Assert.Contains(Fleet + "leftTransform/UnitContext/RepairPopup/RepairCostText: 20", game.Texts());
            GameRun.Touch("click " + Fleet + "leftTransform/UnitContext/RepairPopup/RepairConfirmButton");
            Assert.True(game.RunUntil(() => bat.BattleState.HullIntegrity == 1), "not repaired");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(234))), "no message");
            Assert.InRange(GameState.Player.MainReactor.ResourceAmount, energy - 20, energy - 19); // what it produced meanwhile aside
        }
    }

    [Fact]
    public void RepairingAllUnitsPaysPowerCores()
    {
        using (GameRun game = Open(() => BuildingTypes.Hangar))
        {
            Unit bat = DamagedBat(game);
            GameRun.Touch("click " + CarrierCard);
            GameRun.Touch("click " + Fleet + "leftTransform/UnitContext/Repairbutton");
            Assert.Contains(Fleet + "leftTransform/UnitContext/RepairPopup/RepairAllCostText: 20", game.Texts());
            GameRun.Touch("click " + Fleet + "leftTransform/UnitContext/RepairPopup/RepairAllButton");
            Assert.True(game.RunUntil(() => bat.BattleState.HullIntegrity == 1), "not repaired");
            Assert.True(game.RunUntil(() => game.Texts().Contains("PlayerStats/CoreText: 1980")), "not paid");
        }
    }

    [Fact]
    public void DraggingAUnitFromTheHangarIntoTheCarrierMovesIt()
    {
        using (GameRun game = Open(() => BuildingTypes.Hangar))
        {
            EngineLoop.RunFrame(0.1f); // the window's first frame: the decks it built twice while opening go
            Unit unit = GameState.Player.Units[1];
            Building carrier = GameState.Player.SpaceCarrier;
            // Slot 4, the middle of the carrier's first deck: one slot (90 pixels) and a half right of and below its corner.
            Transform deck = WinHangar.ActiveInstance.CarrierSlotDecks.transform.Find("DeckPrefab(Clone)");
            Vector3 to = tk2dCamera.Instance.GetComponent<Camera>().WorldToScreenPoint(deck.position + new Vector3(1.35f, -1.35f, 0));
            GameRun.Touch("drag " + HangarCard + " " + (int)to.x + " " + (int)to.y);
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.True(game.RunUntil(() => unit.DAO.building_ref == carrier.DAO.id && unit.Item.SlotIndex == 4), "not moved");
            Assert.Equal(4, (int)player.Units.Find(u => u["id"] == unit.DAO.id)["slot_pos"]);
            // The card snaps into the slot: one slot right of and below the deck's corner.
            UnitSlotCard card = System.Array.Find(deck.GetComponentsInChildren<UnitSlotCard>(), c => c.unit == unit);
            Assert.True(game.RunUntil(() => card.transform.localPosition == new Vector3(0.9f, -0.9f, 0)), "not snapped in");
        }
    }
}
