using UnityEngine;
using Xunit;

// The tutorial, as a new player follows it from "Welcome" to its last step: NEXT, or a click on the
// tutorial's click point wherever it points, and the drags it asks for.
[Collection("Game")]
public class TutorialTests
{
    static string PathOf(Transform at)
    {
        string path = at.name;
        for (Transform parent = at.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }

    // The click point sits under the object it points at (a GUI object), else under Gui/Center.
    static void ClickWhereItPoints(GameRun game)
    {
        Transform at = Tutorial.ActiveInstance.ClickPointTrigger.transform;
        Assert.True(game.RunUntil(() => at.gameObject.activeInHierarchy), "no click point ");
        GameRun.Touch("click " + PathOf(at));
    }

    static void Says(GameRun game, int text)
    {
        Assert.True(game.RunUntil(() => game.Texts().Contains("Tutorial/Description/texMesh: " + StringDB.Get(text))), "no text " + text);
    }

    const string CrystalCard = "Gui/BottomRight/WinCrystalInventory(Clone)/InventorySlotDeck/CrystalSlotCard(Clone)/Infobutton";

    [Fact]
    public void NewPlayerFollowsTheTutorialToItsEnd()
    {
        using (GameRun game = new GameRun(false))
        {
            game.RunToBase();
            Says(game, 320);
            Assert.Null(Scenes.Find("GuiMain/mainMenu"));
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 321);
            GameRun.Touch("tap Gui/Center/ClickMarker/visuals"); // a tap lands where the click point shows: on the Construction Center
            Assert.Equal(BuildingTypes.ConstructionCenter, BaseGuiContext.ActiveInstance.LastSelection.Template.TypeID);
            ClickWhereItPoints(game); // the Construction Center
            Says(game, 322);
            ClickWhereItPoints(game); // the context's build button
            // the build window: its first card is each producer in turn, built by a click on its confirm button
            foreach (int type in new[] { BuildingTypes.OxygenConverter, BuildingTypes.BananaGreenhouse, BuildingTypes.IronMine })
            {
                string name = TemplateDB.GetBuildingTemplateByID(type * 100 + 1).Name;
                Assert.True(game.RunUntil(() => WinConstructBuilding.ActiveInstance.Cards[0].NameText.text == name), "first card not " + name);
                ClickWhereItPoints(game);
                Assert.True(game.RunUntil(() => GameState.Player.CountBuildingsWithTypeID(type) == 1), "not built: " + type);
            }
            Says(game, 323);
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 324);
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 325);
            ClickWhereItPoints(game); // the shipyard
            Says(game, 326);
            ClickWhereItPoints(game); // the context's build button
            for (int units = 1; units <= 2; units++)
            {
                ClickWhereItPoints(game); // the first unit card's confirm button
                int count = units;
                Assert.True(game.RunUntil(() => GameState.Player.Units.Count == count), "no unit " + count);
            }
            Says(game, 327);
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 328);
            ClickWhereItPoints(game); // the carrier
            Says(game, 329);
            ClickWhereItPoints(game);
            Says(game, 330);
            // both units from the hangar into the carrier's first deck
            EngineLoop.RunFrame(0.1f);
            const string HangarCard = "Gui/BottomRight/WinHangar(Clone)/HangarSlotDeck/DeckPrefab(Clone)/CardPrefab(Clone)/Infobutton";
            const string Deck = "Gui/BottomRight/WinHangar(Clone)/CarrierSlotDecks/DeckPrefab(Clone)/";
            GameRun.Touch("drag " + HangarCard + " " + Deck + "Slot1");
            Assert.True(game.RunUntil(() => GameState.Player.Units.FindAll(u => u.DAO.building_ref == GameState.Player.SpaceCarrier.ID).Count == 1), "not moved");
            GameRun.Touch("drag " + HangarCard + " " + Deck + "Slot2");
            Says(game, 331);
            ClickWhereItPoints(game); // the world button
            Says(game, 332);
            ClickWhereItPoints(game); // the campaign planet
            Says(game, 333);
            ClickWhereItPoints(game); // the first campaign base
            Says(game, 334);
            ClickWhereItPoints(game); // ATTACK
            const string Launch = "Gui/BottomRight/WinBattleUnits(Clone)/scrollContainer/UnitCardPrefab(Clone)/Launchbutton";
            Assert.True(game.RunUntil(() => Scenes.Find(Launch) != null), "no unit cards");
            GameRun.Touch("click " + Launch);
            Assert.True(game.RunUntil(() => Scenes.Find(Launch) != null), "no second unit card");
            GameRun.Touch("click " + Launch);
            Says(game, 335);
            // the battle is fought out; the result collected, the click point is on the world button
            Assert.True(game.RunUntil(() => Scenes.Find("BattleUi/resultScreen/LootButton") != null), "the battle never ended");
            Assert.Contains("BattleUi/resultScreen/WinConditionText: " + StringDB.Get(221), game.Texts());
            GameRun.Touch("click BattleUi/resultScreen/LootButton");
            ClickWhereItPoints(game);
            Says(game, 338);
            ClickWhereItPoints(game); // home
            Says(game, 336);
            game.Restart(); // the game quit and started again goes on at the crystals
            Says(game, 336);
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 337);
            ClickWhereItPoints(game); // the crystal reactor
            Says(game, 339);
            ClickWhereItPoints(game);
            Says(game, 340);
            game.Wait(1);
            GameRun.Touch("drag " + CrystalCard + " Gui/BottomRight/WinCrystalFusion(Clone)/SlotDuplet/Slot1");
            Says(game, 341);
            ClickWhereItPoints(game); // FUSE
            Says(game, 342);
            Assert.Equal(1, game.Server.Game.Players[0].Stacks.Find(s => s["crystal_ref"] == 12)["amount"].ToInt32());
            GameRun.Touch("click Tutorial/NextButton");
            Says(game, 343);
            ClickWhereItPoints(game); // the main reactor
            Says(game, 344);
            ClickWhereItPoints(game);
            Says(game, 345);
            game.Wait(1);
            GameRun.Touch("drag " + CrystalCard + " Gui/BottomRight/WinCrystalSlotting(Clone)/SlotTriplet/Slot1");
            Assert.True(game.RunUntil(() => GameState.Player.Crystals.Exists(c => c.Status == CrystalStatus.Attached)), "not slotted");
            Assert.True(game.RunUntil(() => game.Texts().Contains("/CrystalBuff: +200\n")), "no buff"); // the fused red crystal: +10 % hull a level
            GameRun.Touch("click " + PathOf(WinCrystalSlotting.ActiveInstance.CloseButton.transform));
            Says(game, 346);
            GameRun.Touch("click Tutorial/NextButton");
            Assert.True(game.RunUntil(() => Tutorial.TutorialState == 0 && Scenes.Find("GuiMain/mainMenu/ButtonWorld") != null), "the tutorial stays");
            Assert.False(Tutorial.BlockMainMenu);
            // a restart of the game: no tutorial, and the campaign goes on at Pirate 2
            game.Restart();
            Assert.True(game.RunUntil(() => Scenes.Find("GuiMain/mainMenu/ButtonWorld") != null), "no main menu");
            Assert.Equal(0, Tutorial.TutorialState);
            Assert.Equal(2, GameState.Player.CampaignChapterOpponent);
        }
    }
}
