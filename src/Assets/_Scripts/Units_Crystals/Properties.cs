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
    LastMonitoredPropertyID,
    // only shown (a stat's label and icon), not monitored: the buildings' buff arrays hold 13 values
    ProductionRateBuff = LastMonitoredPropertyID
}
