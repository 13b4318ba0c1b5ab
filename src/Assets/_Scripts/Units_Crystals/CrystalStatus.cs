/// <summary>
/// Where a crystal is (CrystalDAO.status): in the player's inventory or attached to a building or unit.
/// </summary>
public enum CrystalStatus
{
    Inventory = 0,
    Attached = 1
}
