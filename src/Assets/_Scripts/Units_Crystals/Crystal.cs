using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A crystal is an item of the game which is used for forging weapons, increasing unit stats,
/// improving human beings and ship/defense structures. It is ubiquitous and a must have
/// commodity of the player.
/// 
/// Crystals will change the characteristics/state of buildings by using supplied components
/// to mimic the needed functionality with a dynamic flair. The design is such that crystals
/// can be attached to any of the three upper types (or, rather, to any conceivable component)
/// however, it does have rules set up. An attack crystal attached to a shield generator
/// should not have as much practical use as if it was attached to a weapon.
/// 
/// The focus of the design is to be as versitile as possible in order to support the dynamic
/// feature that is planned to be implemented. There is no ridgedity to the design of the upper
/// types, and it is designed to support functionality that is potentially possible or liikely
/// to come in consideration at a later time.
/// </summary>
public sealed class Crystal
{
    public InventoryItem Item;

    public CrystalDAO CrystalDAO { get; private set; } // don't set directly
    public CrystalStackDAO StackDAO { get; private set; } // don't set directly
    public CrystalTemplate Template { get; private set; } // don't set directly
    public CrystalStatus Status { get; private set; } // don't set directly

    public void SetData( CrystalDAO crystalDAO )
    {
        CrystalDAO = crystalDAO;
        StackDAO = null;
        Item.ID = crystalDAO.id;
        Item.SlotIndex = crystalDAO.slot_pos;
        Item.Width = 1;
        Item.Height = 1;
        Status = (CrystalStatus)crystalDAO.status;
    }

    public void SetData( CrystalStackDAO stackDAO )
    {
        CrystalDAO = null;
        StackDAO = stackDAO;
        Item.ID = stackDAO.crystal_ref;
        Item.SlotIndex = -1;
        Item.Width = 1;
        Item.Height = 1;
        Status = CrystalStatus.Inventory;
    }

    /// <summary>
    /// Returns a name intended for visitors to the inventory who just want to see the crystal's
    /// name.
    /// </summary>
    public string GetInstanceName()
    {
        if( CrystalDAO != null )
        {
            return string.Concat(
                "Crystal ", Template.Color, " L", Template.Level, " (instance ID: ", Item.ID, ")" );
        }
        else if( StackDAO != null )
        {
            return string.Concat(
                "Crystal ", Template.Color, " L", Template.Level, " (stack crystal ID: ", Item.ID, ")" );
        }
        else
        {
            return string.Concat(
                "Crystal ", Template.Color, " L", Template.Level, " (no DAO)" );
        }
    }

    public static Crystal Create( CrystalTemplate template )
    {
        Crystal newCrystal = new Crystal();
        newCrystal.Template = template;
        newCrystal.Item = new InventoryItem();
        InventoryItem.Invalidate( ref newCrystal.Item );
        return newCrystal;
    }

    public static void SetupInventories( User user )
    {
        Dictionary<int, List<Crystal>> inventories = new Dictionary<int, List<Crystal>>();
        int buildingId = user.FindFirstBuildingOfType( BuildingTypes.CrystalReactor ).ID;

        foreach( Crystal c in user.Crystals )
        {
            int finalInventoryId;

            if( c.Status == CrystalStatus.Inventory )
            {
                finalInventoryId = buildingId;
            }
            else
            {
                continue;
            }

            if( !inventories.ContainsKey( finalInventoryId ) )
            {
                List<Crystal> crystals = new List<Crystal>();
                inventories.Add( finalInventoryId, crystals );
                crystals.Add( c );
            }
            else
            {
                inventories[ finalInventoryId ].Add( c );
            }
        }

        foreach( int inventoryId in inventories.Keys )
        {
            BuildingCrystalInventory inventory;
            inventory = user.FetchBuildingCrystalInventory( inventoryId );
            if( inventory == null )
            {
                Debug.LogWarning( "Failed to fetch the crystal inventory for building " +
                    user.FindBuilding( inventoryId ).GetInstanceName() +
                    " while setting the user data! Ignoring." );
                continue;
            }

            List<Crystal> assignables = inventories[ inventoryId ];

            inventory.GrowHeigthFor( assignables );

            foreach( Crystal c in assignables )
            {
                bool isSlotUsable = inventory.CanBeSetAt( c.Template, c.Item.SlotIndex );
                if( !isSlotUsable )
                {
                    int index = inventory.FindFirstStackableIndex( c.Template );
                    if( index < 0 )
                    {
                        Debug.LogWarning( "There is no free slot available for crystal " + c.GetInstanceName() +
                            " in the inventory of building ID " + inventoryId + "! Ignoring. (Sam K.)" );
                        continue;
                    }
                    c.Item.SlotIndex = index;
                }

                inventory.Include( c );
            }
        }
    }

    /// <summary>
    /// Returns the number of crystals of type 'template' needed to create a crystal of one
    /// level higher than the type of 'template'. The result is always positive and scales
    /// with the template's level.
    /// </summary>
    /// <param name="template">
    /// A valid crystal template.
    /// </param>
    public static int CalculateFusionCosts( CrystalTemplate template )
    {
        float cubedLevel = template.Level;
        cubedLevel = cubedLevel * cubedLevel * cubedLevel;
        int costs = GameConfiguration.CrystalFusionBaseCost * Mathf.CeilToInt(
            ( GameConfiguration.CrystalFusionDenominatorScale * cubedLevel +
            GameConfiguration.CrystalFusionDenominatorBias )
            / ( cubedLevel + GameConfiguration.CrystalFusionNumeratorBias ) );
        return costs;
    }
}
