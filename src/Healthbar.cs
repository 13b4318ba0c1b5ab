/*
 * Floating shield and hull bars for battle buildings and units, pooled in static lists. allItems
 * holds idle bars; allBattleItems holds those in the current battle. Create reuses an idle bar or
 * instantiates the prefab, binds it to the owner's view and BattleState, and leaves it hidden.
 * UpdateBattleHealthbars then compares each bar against its cached points, shows damage numbers,
 * and reveals the bar briefly. ClearAfterBattle deactivates battle bars and returns them to the
 * idle pool.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Follow3dObject))]
public class Healthbar : MonoBehaviour
{
    public tk2dUIProgressBar shield;
    public tk2dUIProgressBar health;

    public Follow3dObject follower;
    public GameObject Bar;

    public Color FriendlyShield;
    public Color FriendlyHp;

    public Color EnemyShield;
    public Color EnemyHp;

    public bool IsFriendly;

    /// <summary>
    /// The idle pool refilled by ClearAfterBattle and drawn from by Create.
    /// </summary>
    private static List<Healthbar> allItems = new List<Healthbar>();
    private static List<Healthbar> allBattleItems = new List<Healthbar>();

    /// <summary>
    /// Hull and shield values from the last update, used to compute the damage dealt since then.
    /// </summary>
    private int hullPoints;
    private int shieldPoints;


    private const int ShieldColorID = 0;
    private const int HullColorID = 1;

    public BattleState BattleState;

    private CompoundTk2dFader fader;

    public static void CreateForBattleBuildings(List<Building> buildings)
    {
        allBattleItems.Clear();

        foreach (Building b in buildings)
        {
            // Building bars are created as non-friendly and unit bars as friendly.
            allBattleItems.Add(Healthbar.Create(b, null, false));
        }
    }

    public static void CreateForBattleUnit(Unit u)
    {
        allBattleItems.Add(Healthbar.Create(null, u, true));
    }

    public static void ClearAfterBattle()
    {
        foreach (Healthbar h in allBattleItems)
        {
            allItems.Add(h);
            h.gameObject.SetActive(false);
        }

        allBattleItems.Clear();
    }



    public static Healthbar Create(Building building, Unit unit, bool isFriendly = false)
    {
        Healthbar healthbar = null;
        if (allItems.Count > 0)
        {
            healthbar = allItems[0];
            // Reuses the first idle bar, if one exists.
            allItems.Remove(healthbar);
        }

        if (healthbar == null)
        {
            healthbar = Instantiate(PrefabLibrary.ActiveInstance.HealthBar);
            healthbar.follower = healthbar.GetComponent<Follow3dObject>();
            // New bars are parented under the world GUI root, so HideWorldGui hides them too.
            healthbar.gameObject.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiWorld;
        }

        if (building != null)
        {
            // Setting Target through the property repositions the follower at once.
            healthbar.follower.Target = building.View;
            healthbar.BattleState = building.BattleState;
        }
        else if (unit != null)
        {
            healthbar.follower.Target = unit.View;
            healthbar.BattleState = unit.BattleState;

        }
        healthbar.IsFriendly = isFriendly;
        healthbar.SetStartValues();
        // Bars stay hidden until UpdateValues first sees damage.
        healthbar.gameObject.SetActive(false);

        return healthbar;
    }


    public static void UpdateBattleHealthbars()
    {
        foreach (Healthbar hp in allBattleItems)
        {
            hp.UpdateValues();
        }
    }

    public void SetStartValues()
    {
        this.health.Value = this.BattleState.HullIntegrity;
        this.shield.Value = this.BattleState.ShieldIntegrity;
        this.hullPoints = this.BattleState.HullStrength;
        this.shieldPoints = this.BattleState.ShieldEnergy;

        if (this.IsFriendly)
        {
            this.health.clippedSpriteBar.color = this.FriendlyHp;
            this.shield.clippedSpriteBar.color = this.FriendlyShield;
        }
        else
        {
            this.health.clippedSpriteBar.color = this.EnemyHp;
            this.shield.clippedSpriteBar.color = this.EnemyShield;
        }
    }


    public void UpdateValues()
    {
        // Positive values are losses; e.g. cached hull 100 and current 70 give damage 30, shown as
        // floating text in the hull colour.
        int damage = hullPoints - this.BattleState.HullStrength;
        int shieldDamage = shieldPoints - this.BattleState.ShieldEnergy;

        if (damage + shieldDamage != 0)
        {
            // Cancelling any pending Hide keeps the bar visible for two seconds after the latest
            // hit.
            this.CancelInvoke();

            if (shieldDamage != 0)
            {
                WorldText.create( follower.Target, shieldDamage.ToString(), ShieldColorID);
            }

            if (damage != 0)
            {
                WorldText.create( follower.Target, damage.ToString(), HullColorID);
            }

            this.shield.Value = this.BattleState.ShieldIntegrity;
            this.health.Value = this.BattleState.HullIntegrity;
            this.gameObject.SetActive(true);

            this.hullPoints = this.BattleState.HullStrength;
            this.shieldPoints = this.BattleState.ShieldEnergy;

            if (this.BattleState.HullIntegrity > 0f)
            {
                this.Invoke("Hide", 2f);
            }
            else
            {
                // A destroyed target starts fading at once instead of waiting.
                this.Hide();
            }
        }
    }

    public void Hide()
    {
        // Hiding fades the bar out and leaves the GameObject active.
        this.fader.FadeOut();
    }


    void Awake()
    {
        this.fader = this.GetComponent<CompoundTk2dFader>();
    }
}
