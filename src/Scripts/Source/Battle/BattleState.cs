/*
 * Holds the combat stats of one building or unit. Initialize fills them from the template, scaled
 * by crystal buffs, and a replay initialization zeroes the damage. DealDamage takes from the
 * shield first and then from the hull, and marks the object Destroyed when the hull reaches zero.
 * ActivateForBattle chooses Active or Destroyed from the remaining hull.
 */
using UnityEngine;

/// <summary>
/// Data related to combat.
/// </summary>
public sealed class BattleState
{
	/// <summary>
	/// The count comes from the enum value LastMonitoredPropertyID cast to int.
	/// </summary>
	public const int PropertyCount = (int)Properties.LastMonitoredPropertyID;

	/// <summary>
	/// The unbuffed template damage is kept so that damage buffs are added and removed relative to
	/// it.
	/// </summary>
	private int baseDamageAmount;
	/// <summary>
	/// Starting at 1 keeps the HullIntegrity division defined before Initialize runs.
	/// </summary>
	private int maxShieldEnergy = 1;
	private int maxHullStrength = 1;

	public int ID { get; private set; }

	public BattleStatus Status { get; private set; }

	public int ShieldEnergy { get; private set; }

	public int HullStrength { get; private set; }

	public int DamageAmount { get; private set; }

	public DamageType DamageType { get; private set; }

	public float DamageRadius { get; private set; }

	public float Range { get; private set; }

	public float AttackRate { get; private set; }

	public int Special { get; private set; }

	public int Piercing { get; private set; }

	public float MoveSpeed { get; private set; }

	public float AvoidanceRadius { get; private set; }

	public float AimSpeed { get; private set; }

	public float SpeedFactor = 1;

	public Vector3 Extents { get; private set; }

	public Transform ViewTransform { get; private set; }

	/// <summary>
	/// Returns 0 instead of dividing when the object has no shield capacity.
	/// </summary>
	public float ShieldIntegrity { get { return maxShieldEnergy > 0 ? (float)ShieldEnergy / (float)maxShieldEnergy : 0f; } }

	public float HullIntegrity { get { return (float)HullStrength / (float)maxHullStrength; } }

	// Assisted battle-time data:
	public ushort ReplayTrackIndex;
	public BattleState HackedBy;
	public AIState AI;

	/// <summary>
	/// Initializes data for a building belonging to the player.
	/// </summary>
	/// <param name="building">The player's building.</param>
	public void Initialize(Building building, bool isReplay = false)
	{
		BuildingTemplate template = building.Template;

		ID = building.ID;
		Status = BattleStatus.Inactive;
		// The buff is a fraction of the template value, truncated by the int cast. For example,
		// hull 100 with buff 0.255 gives 100 + 25 = 125.
		maxHullStrength = template.HullStrength + (int)(building.GetCrystalBuffValue(Properties.Hitpoints) * template.HullStrength);
		HullStrength = maxHullStrength;
		maxShieldEnergy = template.ShieldEnergy + (int)(building.GetCrystalBuffValue(Properties.Shield) * template.ShieldEnergy);
		ShieldEnergy = maxShieldEnergy;
		baseDamageAmount = template.DamageAmount;
		DamageAmount = baseDamageAmount + (int)(building.GetCrystalBuffValue(Properties.Damage) * baseDamageAmount);
		DamageType = template.DamageType;
		DamageRadius = template.DamageRadius;
		Range = template.Range + building.GetCrystalBuffValue(Properties.Range) * template.Range;
		AttackRate = template.AttackRate + building.GetCrystalBuffValue(Properties.FireRate) * template.AttackRate;
		Special = 0;
		Piercing = 0;
		MoveSpeed = 0;
		AvoidanceRadius = 0;
		AimSpeed = 0;
		SpeedFactor = 1;
		HackedBy = null;
		Extents = Vector3.one * 10;

		// The extents double to 20 only for the main reactor, and only while a BuildingTypes
		// instance is active.
		if (BuildingTypes.ActiveInstance != null && building.Template.TypeID == BuildingTypes.MainReactor)
		{
			Extents *= 2;
		}

		if (building.View != null)
		{
			ViewTransform = building.View.transform;
			// AimSpeed is copied from an AimerAI on the view if one exists; otherwise it stays 0.
			AimerAI aimer = building.View.GetComponent<AimerAI>();

			if (aimer)
				AimSpeed = aimer.AimSpeed;
		}
		else
		{
			ViewTransform = null;
		}

		AI = null;

		// In a replay the object deals no damage.
		if (isReplay)
			DamageAmount = 0;
	}

	/// <summary>
	/// Initializes data for a unit belonging to the player.
	/// </summary>
	/// <param name="unit">The player's unit.</param>
	public void Initialize(Unit unit, bool isReplay = false)
	{
		UnitTemplate template = unit.Template;

		ID = unit.Item.ID;
		Status = BattleStatus.Inactive;
		// Units round the buff up with CeilToInt. For example, 10 * 0.25 = 2.5 becomes 3. The
		// current hull comes from the stored hitpoints, so a unit can start a battle damaged.
		maxHullStrength = template.HullStrength + Mathf.CeilToInt(unit.GetCrystalBuffValue(Properties.Hitpoints) * template.HullStrength);
		HullStrength = unit.DAO.hitpoints + Mathf.CeilToInt(unit.GetCrystalBuffValue(Properties.Hitpoints) * unit.DAO.hitpoints);
		maxShieldEnergy = template.ShieldEnergy + Mathf.CeilToInt(unit.GetCrystalBuffValue(Properties.Shield) * template.ShieldEnergy);
		ShieldEnergy = maxShieldEnergy;
		baseDamageAmount = template.DamageAmount;
		DamageAmount = baseDamageAmount + Mathf.CeilToInt(unit.GetCrystalBuffValue(Properties.Damage) * baseDamageAmount);
		DamageType = template.DamageType;
		DamageRadius = template.DamageRadius;
		Range = template.Range + unit.GetCrystalBuffValue(Properties.Range) * template.Range;
		AttackRate = template.AttackRate + unit.GetCrystalBuffValue(Properties.FireRate) * template.AttackRate;
		Special = template.Special;
		Piercing = template.Piercing;
		MoveSpeed = template.Speed;
		// Footprint half-area rounded up, capped at 2, times 2.75. A 1x1 unit gives 2.75, and 2x2
		// or 3x3 units give 5.5.
		AvoidanceRadius = Mathf.Min(Mathf.Ceil(unit.Item.Width * unit.Item.Height * .5f), 2) * 2.75f;
		AimSpeed = 0;
		SpeedFactor = 1;
		HackedBy = null;
		Extents = Vector3.one * 2.75f;

		if (unit.View != null)
		{
			ViewTransform = unit.View.transform;
			AimerAI aimer = unit.View.GetComponent<AimerAI>();

			if (aimer)
				AimSpeed = aimer.AimSpeed;
		}
		else
		{
			ViewTransform = null;
		}

		AI = null;

		if (isReplay)
			DamageAmount = 0;
	}

	/// <summary>
	/// Adds a damage buff effect.
	/// </summary>
	/// <param name="percent"></param>
	public void AddDamageBuff(float percent)
	{
		// Uses the same rounding as RemoveDamageBuff, so adding and then removing the same percent
		// cancels out.
		DamageAmount += Mathf.CeilToInt(percent * baseDamageAmount);
	}

	/// <summary>
	/// Removes a damage buff effect.
	/// </summary>
	/// <param name="percent"></param>
	public void RemoveDamageBuff(float percent)
	{
		DamageAmount -= Mathf.CeilToInt(percent * baseDamageAmount);
	}

	/// <summary>
	/// Recharges the shield.
	/// </summary>
	public void RechargeShield()
	{
		ShieldEnergy = maxShieldEnergy;
	}

	/// <summary>
	/// Activates the combat component for battle mode.
	/// </summary>
	public void ActivateForBattle()
	{
		// An object whose hull is already empty goes straight to Destroyed.
		if (HullStrength > 0)
			Status = BattleStatus.Active;
		else
			Status = BattleStatus.Destroyed;
	}

	/// <summary>
	/// Deactivates the combat component after a battle, preserving cooldowns.
	/// </summary>
	public void DeactivateAfterBattle()
	{
		Status = BattleStatus.Inactive;
	}

	/// <summary>
	/// Deals damage to this combat component.
	/// </summary>
	/// <param name="value"></param>
	public void DealDamage(int value)
	{
		int leftover;

		// Damage shield first.
		if (ShieldEnergy > 0)
		{
			// Example: shield 30 and damage 50 give leftover 20, so the hull takes 20. With damage
			// 10, the leftover is -20 and the hull is untouched.
			leftover = value - ShieldEnergy;
			ShieldEnergy -= value;
			value = leftover;
		}

		// Damage hull with remainder.
		if (value > 0)
		{
			// The subtraction above can leave the shield negative, so it is reset to 0 whenever
			// damage spills into the hull.
			ShieldEnergy = 0;
			HullStrength -= value;
		}

		// Check destruction state.
		if (HullStrength <= 0)
		{
			HullStrength = 0;
			Status = BattleStatus.Destroyed;
		}
	}
}
