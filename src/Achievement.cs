/*
 * Matches a player's achievement status record to its static template from TemplateDB, caches that
 * template's three star loot entries and star thresholds, and derives the shown reward and the
 * claim flags from the status codes. SetData has to run first, because every property and method
 * reads template, loots or starValues. Daily achievements take their reward from the first star's
 * loot only; long-term ones take it from the star chosen by getCurrentLongtermStar.
 */
using UnityEngine;


public sealed class AchievementTemplate {
    public StaticAchievementDAO DAO;

    public void SetData(StaticAchievementDAO dao) {
        DAO = dao;
    }
}


public sealed class Achievement {
    public AchievementStatusDAO DAO;
    public AchievementTemplate template;
    private StaticLootDAO[] loots = new StaticLootDAO[3];
    private int[] starValues = new int[3];

    public void SetData(AchievementStatusDAO dao) {
        DAO = dao;

        // Scans all templates without stopping, so if several share the id, the last match is
        // kept.
        foreach (AchievementTemplate ac in TemplateDB.AchievementTemplates) {
            if (ac.DAO._id == DAO.achievement_ref) {
                template = ac;
            }
        }

        if (template == null) {
            Debug.LogError("Playerachievement w/o Template achieved! " + "id " + DAO.achievement_ref);
        }


        loots[0] = TemplateDB.GetLootByID(template.DAO.star_1_loot_ref);
        loots[1] = TemplateDB.GetLootByID(template.DAO.star_2_loot_ref);
        loots[2] = TemplateDB.GetLootByID(template.DAO.star_3_loot_ref);
        starValues[0] = template.DAO.star_value_1;
        starValues[1] = template.DAO.star_value_2;
        starValues[2] = template.DAO.star_value_3;
    }

    /// <summary>
    /// Checks fields in a fixed order (banana, oxygen, iron, power core, energy) and returns the
    /// type of the first positive one; for example, banana 0 and oxygen 50 gives Oxygen.
    /// </summary>
    private int getFirstFilledResourceType(CreditDAO dao) {
        if (dao.banana > 0) {
            return (int)Currencies.Banana;
        }
        if (dao.oxygen > 0) {
            return (int)Currencies.Oxygen;
        }

        if (dao.iron > 0) {
            return (int)Currencies.Iron;
        }

        if (dao.powerCore > 0) {
            return (int)Currencies.Premium;     // power core
        }

        if (dao.energy > 0) {
            return (int)Currencies.Energy;
        }


        return (int)Currencies.None;     // UNKNOWN
    }

    /// <summary>
    /// Uses the same order as getFirstFilledResourceType, so the amount returned belongs to the
    /// type reported there; returns 0 when no field is positive.
    /// </summary>
    private int getFirstFilledResourceAmount(CreditDAO dao) {
        if (dao.banana > 0) {
            return dao.banana;
        }
        if (dao.oxygen > 0) {
            return dao.oxygen;
        }

        if (dao.iron > 0) {
            return dao.iron;
        }

        if (dao.powerCore > 0) {
            return dao.powerCore;
        }

        if (dao.energy > 0) {
            return dao.energy;
        }

        return 0;
    }

    /// <summary>
    /// Int of the resource type -> UTIL.getResourceName to get the name of the type. 
    /// </summary>
    public int LootResource {
        get {
            if (template.DAO.daily) {
                return getFirstFilledResourceType(loots[0].creditLoot);
            } else {
                return getFirstFilledResourceType(loots[getCurrentLongtermStar()].creditLoot);
            }
        }
    }

    public int getCurrentLongtermValue() {
        return starValues[getCurrentLongtermStar()];

    }

    /// <summary>
    /// A star counts as done once its loot status reaches 2; returns the index of the first
    /// unfinished star, for example statuses 2 and 1 give 1, and stops at 2, so it always indexes
    /// within the three-element arrays.
    /// </summary>
    public int getCurrentLongtermStar() {
        if (DAO.status_loot_1 < 2) return 0;
        if (DAO.status_loot_2 < 2) return 1;
        else return 2;

    }



    /// <summary>
    /// Amount of the fill resourceType
    /// </summary>
    public int LootAmount {
        get {
            if (template.DAO.daily) {
                return getFirstFilledResourceAmount(loots[0].creditLoot);
            } else {
                return getFirstFilledResourceAmount(loots[getCurrentLongtermStar()].creditLoot);
            }

        }
    }

    public string Name {
        get { return StringDB.Get(template.DAO.name_ref); }
    }

    public string Description {
        get { return StringDB.Get(template.DAO.desc_ref); }
    }

    public bool lootClaimable {
        get {
            if (lootDailyClaimable || lootLongtimeClaimable) {
                return true;
            }
            return false;
        }
    }
    public bool lootDailyClaimable {
        get {
            if (!template.DAO.daily) return false;
            return (DAO.status == 1 && DAO.status_loot_1 == 1);
        }
    }
    public bool lootLongtimeClaimable {
        get {
            if (template.DAO.daily) return false;
            // Long-term loot is claimable when any of the three star loot statuses is 1.
            return (DAO.status_loot_1 == 1 || DAO.status_loot_2 == 1 || DAO.status_loot_3 == 1);
        }
    }
    public bool isRemainingDaily {
        get {
            return (template.DAO.daily && DAO.status == 0);
        }
    }

}
