/*
 * Holds a unit type's stats, costs, name and per-color crystal modifiers. Most fields default to
 * -1 until data fills them. HullStrength, ShieldEnergy and Speed start at 1, and each crystal mod
 * starts with no effect, so unconfigured templates give no crystal bonus.
 */
using UnityEngine;
using System;

public sealed class UnitTemplate
{
	public UnitTemplate()
	{
	}
	
	/// <summary>
	/// Builds name and level, for example "Hornet L3".
	/// </summary>
	public static string GetInstanceName(UnitTemplate template)
	{
		return template.Name + " L" + template.Level;
	}
	
	public int    TemplateID = -1;
	public int    TypeID = -1;
	public int    Level = -1;
	public int    NextLevelTemplateID = -1;
	public int    HullStrength = 1;
	public int    ShieldEnergy = 1;
	public int    DamageAmount;
	public DamageType    DamageType;
	public float    DamageRadius;
	public float	Range;
	public float	AttackRate;
	public int    Slots = -1;
	public int	CostBitfield;
	public int    CostIron = -1;
	public int    CostBanana = -1;
	public int    CostOxygen = -1;
	public int    CostEnergy = -1;
	public int    CostJewels = -1;
	public int    TargetTypeID = -1;
	public int    Speed = 1;
	public int    Special;
	public int	Piercing;
	public string    Name;
	public string    Description;
	public int    ShopCategory = -1;
	public CrystalMod     CrystalModRed   = new CrystalMod(CrystalEffect.None, 0);
	public CrystalMod     CrystalModBlue  = new CrystalMod(CrystalEffect.None, 0);
	public CrystalMod     CrystalModGreen = new CrystalMod(CrystalEffect.None, 0);
}
