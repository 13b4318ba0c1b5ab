public sealed class BuildingUnitInventory
{
    /// <summary>
    /// The number of slots that the inventory will be wide.
    /// This is chosen collectively with static members of other classes;
    /// better don't change it.
    /// </summary>
    private const int WidthSlots = 3;

    /// <summary>
    /// The number of slots that the inventory will be high.
    /// This is chosen collectively with static members of other classes;
    /// better don't change it.
    /// </summary>
    private const int HeightSlots = 3;

    private Building ownerBuilding;

    /// <summary>
    /// All layouts that together represent this inventory.
    /// The SlotIndex of an InventoryItem is not expressed
    /// relative to a specific layout, but relative to the index of
    /// layouts.
    /// </summary>
    private readonly System.Collections.Generic.List<InventoryLayout> layouts
        = new System.Collections.Generic.List<InventoryLayout>();

    private readonly System.Collections.Generic.Dictionary<int, Unit> unitsByID
        = new System.Collections.Generic.Dictionary<int, Unit>();



    public BuildingUnitInventory(Building ownerBuilding)
    {
        this.ownerBuilding = ownerBuilding;
    }



    public void FetchAll(System.Collections.Generic.List<Unit> result)
    {
        result.Clear();

        foreach (InventoryLayout layout in layouts)
        {
            var items = layout.Items;

            foreach (var item in items)
            {
                int unitID = item.ID;

                if (!unitsByID.ContainsKey(unitID))
                {
                    //
                    // This unit was not included? Inconsistency!
                    //

                    var actualUnit = GameState.FindPlayerUnit(unitID);

                    if (actualUnit != null)
                    {
                        UnityEngine.Debug.LogWarning("Found the non-included unit " + actualUnit.GetInstanceName() + " in the inventory of building " + ownerBuilding.GetInstanceName() + "! Ignoring. (Kim T.)");
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Found the non-included unit ID " + unitID + " in the inventory of building " + ownerBuilding.GetInstanceName() + "! Ignoring. (Kim T.)");
                    }

                    continue;
                }

                result.Add(unitsByID[unitID]);
            }
        }
    }

    public bool FetchAllFromLayout(int layoutIndex, System.Collections.Generic.List<Unit> result)
    {
        result.Clear();

        if (layoutIndex < 0 || layoutIndex >= layouts.Count)
        {
            UnityEngine.Debug.LogWarning("Trying to fetch from the unit inventory of building " + ownerBuilding.GetInstanceName() + " with the invalid layout index " + layoutIndex + "! Ignoring. (Kim T.)");
            return false;
        }

        var layout = layouts[layoutIndex];
        var items = layout.Items;

        foreach (var item in items)
        {
            int unitID = item.ID;

            if (!unitsByID.ContainsKey(unitID))
            {
                //
                // This unit was not included? Inconsistency!
                //

                var actualUnit = GameState.FindPlayerUnit(unitID);

                if (actualUnit != null)
                {
                    UnityEngine.Debug.LogWarning("Found the non-included unit " + actualUnit.GetInstanceName() + " in the inventory of building " + ownerBuilding.GetInstanceName() + "! Ignoring. (Kim T.)");
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Found the non-included unit ID " + unitID + " in the inventory of building " + ownerBuilding.GetInstanceName() + "! Ignoring. (Kim T.)");
                }

                continue;
            }

            result.Add(unitsByID[unitID]);
        }

        return true;
    }

    /// <summary>
    /// Reads the building's capacity and grows the inventory to have at least so
    /// many slots.
    /// Does not reduce the layout count when the number of slots decreases.
    /// Does not shrink any layouts.
    /// </summary>
    public void RefreshInventorySetup()
    {
        int freeSlotsPerLayout = WidthSlots * HeightSlots;
        int freeTotalCapacity = freeSlotsPerLayout * layouts.Count;
        int reqdSlots = ownerBuilding.Template.Slots;

        if (freeTotalCapacity >= reqdSlots)
        {
            return;
        }

        int reqdMoreLayoutCount = UnityEngine.Mathf.CeilToInt((float) reqdSlots / freeSlotsPerLayout) - layouts.Count;
        int nextSlotIndex = freeSlotsPerLayout * layouts.Count;

        for (int i = 0; i < reqdMoreLayoutCount; ++i)
        {
            var additionalLayout = new InventoryLayout();
            additionalLayout.Initialize(nextSlotIndex, WidthSlots, HeightSlots);
            layouts.Add(additionalLayout);

            nextSlotIndex += freeSlotsPerLayout;
        }
    }



    /// <summary>
    /// Occupies the appropriate slot with the unit.
    /// </summary>
    public void Include(Unit unit)
    {
        if (unitsByID.ContainsKey(unit.Item.ID))
        {
            UnityEngine.Debug.LogWarning("Trying to include " + unit.GetInstanceName() + " in the unit inventory of " + ownerBuilding.GetInstanceName() + " even though it is already included! Ignoring. (Kim T.)");
            return;
        }

        int slotIndex = unit.Item.SlotIndex;
        InventoryLayout layout = GetLayout(slotIndex);

        if (layout == null)
        {
            return;
        }

        layout.Include(ref unit.Item);
        unitsByID.Add(unit.Item.ID, unit);
    }

    /// <summary>
    /// Deoccupies the appropriate slot with the unit.
    /// </summary>
    public void Exclude(Unit unit)
    {
        if (!unitsByID.ContainsKey(unit.Item.ID))
        {
            UnityEngine.Debug.LogWarning("Trying to exclude " + unit.GetInstanceName() + " from the unit inventory of " + ownerBuilding.GetInstanceName() + " even though it is already not included! Ignoring. (Kim T.)");
            return;
        }

        int slotIndex = unit.Item.SlotIndex;
        InventoryLayout layout = GetLayout(slotIndex);

        if (layout == null)
        {
            return;
        }

        layout.Exclude(ref unit.Item);
        unitsByID.Remove(unit.Item.ID);
    }

    public int FindFirstUnoccupiedIndexFor(int width, int height)
    {
        foreach (var layout in layouts)
        {
            int slotIndex = layout.FindFirstUnoccupiedIndex(width, height);
            if (slotIndex >= 0)
            {
                return slotIndex;
            }
        }

        return -1;
    }

    public bool CanBeSetAt(Unit unit, int slotIndex)
    {
        InventoryLayout layout = GetLayout(slotIndex);
        if (layout == null)
        {
            return false;
        }

        if (!layout.IsValidSlotIndex(slotIndex))
        {
            return false;
        }

        int width, height;
        Unit.SlotCountToDimensions(unit.Template.Slots, out width, out height);

        return layout.AreAllUnoccupied(slotIndex, width, height, unit.Item.ID);
    }

    public Unit GetAt(int slotIndex)
    {
        InventoryLayout layout = GetLayout(slotIndex);
        if (layout == null)
        {
            return null;
        }

        if (!layout.IsValidSlotIndex(slotIndex))
        {
            return null;
        }

        var itemAt = new InventoryItem();

        bool found = layout.GetAt(slotIndex, ref itemAt);
        if (!found)
        {
            //
            // No unit found.
            //
            return null;
        }

        if (!unitsByID.ContainsKey(itemAt.ID))
        {
            //
            // Inconsistency.
            //
            return null;
        }

        return unitsByID[itemAt.ID];
    }

    public void CopyUnitsTo(System.Collections.Generic.List<Unit> units)
    {
        units.Clear();

        foreach (Unit u in unitsByID.Values)
        {
            units.Add(u);
        }
    }

    public int GetCount()
    {
        return unitsByID.Count;
    }

    public bool MoveTo(Unit unit, int slotIndex)
    {
        if (!unitsByID.ContainsKey(unit.Item.ID))
        {
            UnityEngine.Debug.LogWarning("Trying to move " + unit.GetInstanceName() + " in the unit inventory of " + ownerBuilding.GetInstanceName() + ", but it is not yet included! Ignoring. (Kim T.)");
            return false;
        }

        InventoryLayout oldLayout = GetLayout(unit.Item.SlotIndex);
        InventoryLayout newLayout = GetLayout(slotIndex);

        if (oldLayout == null || newLayout == null)
        {
            //
            // GetLayout already warned.
            // Should never happen, as we already tested that the unit is part of the inventory.
            //

            return false;
        }

        if (!newLayout.IsValidSlotIndex(slotIndex))
        {
            return false;
        }

        if (oldLayout == newLayout)
        {
            //
            // Doing a deoccupation and occupation makes it possible
            // to check the target location as if the unit wasn't there yet.
            //

            newLayout.Deoccupy(ref unit.Item);
            unit.Item.SlotIndex = slotIndex;
            newLayout.Occupy(ref unit.Item);
        }
        else
        {
            oldLayout.Exclude(ref unit.Item);
            unit.Item.SlotIndex = slotIndex;
            newLayout.Include(ref unit.Item);
        }

        return true;
    }



    public InventoryLayout DebugGetLayout(int slotIndex)
    {
        return GetLayout(slotIndex);
    }



    /// <summary>
    /// Returns the layout that the given slot index might fit into.
    /// Returns null and warns when the slot index is invalid.
    /// </summary>
    private InventoryLayout GetLayout(int slotIndex)
    {
        //
        // Just tie the layouts in a row and content ourselves
        // with validating that the slot index is within the range.
        //

        int layoutIndex = slotIndex / (WidthSlots * HeightSlots);

        if (slotIndex < 0 || layoutIndex >= layouts.Count)
        {
            UnityEngine.Debug.LogWarning("Trying to access the unit inventory of " + ownerBuilding.GetInstanceName() + " with the invalid slot index " + slotIndex + "! Returning null. (Kim T.)");
            return null;
        }

        return layouts[layoutIndex];
    }
}
