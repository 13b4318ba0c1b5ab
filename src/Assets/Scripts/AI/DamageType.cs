/// <summary>
/// How a building or unit deals damage (damage_type_ref of the templates): laser, explosion, charge.
/// </summary>
public enum DamageType
{
    SingleTarget = 0,
    Area,
    Charge,
    ENUM_DONE
}
