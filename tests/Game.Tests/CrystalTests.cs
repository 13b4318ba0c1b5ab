using UnityEngine;
using Xunit;

// The crystal jobs: cards dragged through the base1 scene against the server stand-in.
[Collection("Game")]
public class CrystalTests
{
    const string Card = "Gui/BottomRight/WinCrystalInventory(Clone)/InventorySlotDeck/CrystalSlotCard(Clone)/Infobutton";

    // Opens the window, lets it slide in, drags the first card of the inventory (the lowest level, red first)
    // onto the slot and lets it go there.
    static GameRun DragFirstCard(System.Func<int> buildingType, string button, System.Func<Transform> slot)
    {
        GameRun game = UnitTests.Open(buildingType, button);
        float end = Time.time + 1;
        game.RunUntil(() => Time.time > end);
        Vector3 to = tk2dCamera.Instance.GetComponent<Camera>().WorldToScreenPoint(slot().position);
        GameRun.Touch("drag " + Card + " " + (int)to.x + " " + (int)to.y);
        return game;
    }

    [Fact]
    public void DraggingACrystalIntoABuildingsSlotAttachesIt()
    {
        using (GameRun game = DragFirstCard(() => BuildingTypes.IronMine, "CrystalButton", () => WinCrystalSlotting.ActiveInstance.SlotTriplet.slots[0]))
        {
            int mine = GameState.Player.FindFirstBuildingOfType(BuildingTypes.IronMine).ID;
            Assert.True(game.RunUntil(() => GameState.Player.Crystals.Exists(c => c.Status == CrystalStatus.Attached && c.CrystalDAO.building_ref == mine)), "not slotted");
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.Equal(0, (int)player.Crystals.Find(c => c["crystal_ref"] == 11 && c["building_ref"] == mine)["slot_pos"]);
            Assert.True(game.RunUntil(() => game.Texts().Contains("SlotTriplet/Slot1/CrystalSlotCard(Clone)/levelText: 1")), "no card in the slot");
            Assert.Contains("InventorySlotDeck/CrystalSlotCard(Clone)#2/stackCountText: 3×", game.Texts());
        }
    }

    [Fact]
    public void FusingTwoCrystalsPaysEnergyForOneOfTheNextLevel()
    {
        using (GameRun game = DragFirstCard(() => BuildingTypes.CrystalReactor, "FunctionButton", () => WinCrystalFusion.ActiveInstance.SlotDuplet.slots[0]))
        {
            const string Fusion = "Gui/BottomRight/WinCrystalFusion(Clone)/";
            // The second red crystal fills the other slot by itself.
            Assert.Contains(Fusion + "SlotDuplet/Slot2/CrystalSlotCard(Clone)/levelText: 1", game.Texts());
            Assert.Contains(Fusion + "energyCostText: 20", game.Texts());
            int energy = GameState.Player.MainReactor.ResourceAmount;
            GameRun.Touch("click " + Fusion + "FuseButton");
            Assert.True(game.RunUntil(() => game.Texts().Contains(Fusion + "SlotDuplet/CrystalSlotCard(Clone)/levelText: 2")), "no level-2 crystal revealed");
            GameServer.Player player = game.Server.Game.Players[0];
            Assert.Equal(2, (int)player.Stacks.Find(s => s["crystal_ref"] == 11)["amount"]);
            Assert.Equal(1, (int)player.Stacks.Find(s => s["crystal_ref"] == 12)["amount"]);
            Assert.True(GameState.Player.Crystals.Exists(c => c.StackDAO != null && c.StackDAO.crystal_ref == 12));
            Assert.InRange(GameState.Player.MainReactor.ResourceAmount, energy - 20, energy - 19); // what it produced meanwhile aside
        }
    }

    [Fact]
    public void RefusedFusionLeavesTheScreenUsable()
    {
        using (GameRun game = DragFirstCard(() => BuildingTypes.CrystalReactor, "FunctionButton", () => WinCrystalFusion.ActiveInstance.SlotDuplet.slots[0]))
        {
            // The server holds only one red crystal, so it refuses to fuse two.
            game.Server.Game.Players[0].Stacks.Find(s => s["crystal_ref"] == 11)["amount"] = 1;
            GameRun.Touch("click Gui/BottomRight/WinCrystalFusion(Clone)/FuseButton");
            Assert.True(game.RunUntil(() => game.Texts().Contains(StringDB.Get(347))), "no refusal shown");
            Assert.False(HourGlass.ActiveInstance.blocker.activeSelf);
        }
    }
}
