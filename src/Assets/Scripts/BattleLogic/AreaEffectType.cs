/// <summary>
/// The effect an AreaEffect has on the battle states in its area.
/// </summary>
public enum AreaEffectType
{
    None = 0,
    AbsorbDamage,
    SlowDown,
    __InternalCount
}
