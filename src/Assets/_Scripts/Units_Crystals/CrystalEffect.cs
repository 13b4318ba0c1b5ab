/// <summary>
/// The effect of a crystal slotted into a building or unit (crystal_*_fx of the templates).
/// Each effect raises the property of the same name (see CrystalMod).
/// </summary>
public enum CrystalEffect
{
    None = 0,
    Hitpoints,
    Shield,
    ResourceRate,
    ResourceCapacity,
    Range,
    FireRate,
    Damage,
    UnitSlots,
    CritChance,
    ResourceFill,
    TimeHack,
    ENUM_DONE
}
