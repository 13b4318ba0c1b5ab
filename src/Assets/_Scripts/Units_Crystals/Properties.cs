/// <summary>
/// The monitored properties of buildings and units. Arrays of property values are sized
/// LastMonitoredPropertyID and indexed by the property; the order follows CrystalMod's
/// effect-to-property map.
/// </summary>
public enum Properties
{
    None = 0,
    Hitpoints = 1,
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
    DamageMultiplierOnAttack,
    ProductionRateBuff,
    LastMonitoredPropertyID
}
