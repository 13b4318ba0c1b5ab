/// <summary>
/// The monitored properties of buildings and units. Arrays of property values are sized
/// LastMonitoredPropertyID and indexed by the property; the order follows CrystalMod's
/// effect-to-property map (a property has its effect's value; StatPrefab's icons start at Hitpoints).
/// </summary>
public enum Properties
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
    DamageMultiplierOnAttack,
    ProductionRateBuff,
    LastMonitoredPropertyID
}
