/// <summary>
/// The status of a building or unit in a battle.
/// </summary>
public enum BattleStatus
{
    Inactive = 0,
    Active,
    Destroyed
}
