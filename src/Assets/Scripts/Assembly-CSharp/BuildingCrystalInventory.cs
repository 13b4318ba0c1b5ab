/// <summary>
/// Keeps a building's crystals in an InventoryLayout where every crystal template has one slot and
/// further crystals of that template stack in it.
/// </summary>
public sealed class BuildingCrystalInventory
{
    /// <summary>
    /// The number of slots that the inventory will be wide.
    /// This is chosen collectively with static members of other classes;
    /// better don't change it.
    /// </summary>
    private const int WidthSlots = 3;

    //
    // The inventory is dynamically as high as necessary, so minimum of 3.
    //
    private const int MinHeightSlots = 3;

    private Building ownerBuilding;

    private readonly InventoryLayout layout = new InventoryLayout();

    /// <summary>
    /// Lists can be empty, because GetCrystalsFor creates them on lookup; a type counts as present
    /// only when its list has entries.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Crystal>> crystalsByTemplateID
        = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Crystal>>();

    /// <summary>
    /// Holds one entry per occupied slot and must stay in step with the layout.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<int, int> crystalTemplateIDsBySlotIndex
        = new System.Collections.Generic.Dictionary<int, int>();



    public BuildingCrystalInventory(Building ownerBuilding)
    {
        this.ownerBuilding = ownerBuilding;

        layout.Initialize(0, WidthSlots, MinHeightSlots);
    }



    /// <summary>
    /// Adds one crystal per stacked type, in the dictionary's order, and always returns true.
    /// </summary>
    public bool FetchFirstInSlotsFromLayout(System.Collections.Generic.List<Crystal> result)
    {
        result.Clear();

        foreach(var crystals in crystalsByTemplateID.Values)
        {
            if (crystals.Count > 0)
            {
                result.Add(crystals[0]);
            }
        }

        return true;
    }

    /// <summary>
    /// Grows the height of the layout as much as necessary to be able to
    /// contain the asked for additional crystal.
    /// </summary>
    public void GrowHeigthForOne(Crystal additionalCrystal)
    {
        //
        // For all that, we expect crystals to stack.
        //
        const int stackSize = 1;

        // A type that is already stacked needs no new slot.
        if (crystalsByTemplateID.ContainsKey(additionalCrystal.Template.TemplateID) && crystalsByTemplateID[additionalCrystal.Template.TemplateID].Count > 0)
        {
            return;
        }

        int existing = layout.WidthSlots * layout.HeightSlots;
        // Slots needed beyond the free ones, added to the current size. With 3x3 and no free slot:
        // 9 + (1 - 0) = 10, giving CeilToInt(10 / 3) = 4 rows.
        int reqdSlots = existing + (stackSize - layout.FreeSlotCount);

        if (existing >= reqdSlots)
        {
            return;
        }

        //
        // Round up for an exact number of rows.
        //
        int reqdHeigthSlots = UnityEngine.Mathf.CeilToInt((float) reqdSlots / WidthSlots);
        layout.GrowHeightTo(reqdHeigthSlots);

        UnityEngine.Debug.Log("The the crystal inventory of building " + ownerBuilding.GetInstanceName() + " has grown to " + reqdHeigthSlots + " rows. (Kim T.)");
    }

    /// <summary>
    /// Grows the height of the layout as much as necessary to be able to
    /// contain all of the additional crystals the asked for.
    /// Any crystal types that are already included will not count towards the growth.
    /// </summary>
    public void GrowHeigthFor(System.Collections.Generic.List<Crystal> additionalCrystals)
    {
        //
        // For all that, we expect crystals to stack.
        //
        int additionalTypeCount = 0;

        // A null list adds no types, so the layout never grows for it.
        if (additionalCrystals != null)
        {
            var additionalIDs = new System.Collections.Generic.List<int>(90);

            foreach (var crystal in additionalCrystals)
            {
                int templateID = crystal.Template.TemplateID;

                if (crystalsByTemplateID.ContainsKey(templateID) && crystalsByTemplateID[templateID].Count > 0)
                {
                    continue;
                }

                // Several crystals of one new type need only one slot, so each template ID is
                // counted once.
                if (additionalIDs.IndexOf(templateID) < 0)
                {
                    additionalIDs.Add(templateID);
                    ++additionalTypeCount;
                }
            }
        }

        int existing = layout.WidthSlots * layout.HeightSlots;
        // With 3x3, 1 free slot and 3 new types: 9 + (3 - 1) = 11, giving 4 rows.
        int reqdSlots = existing + (additionalTypeCount - layout.FreeSlotCount);

        if (existing >= reqdSlots)
        {
            return;
        }

        //
        // Round up for an exact number of rows.
        //
        int reqdHeigthSlots = UnityEngine.Mathf.CeilToInt((float) reqdSlots / WidthSlots);
        layout.GrowHeightTo(reqdHeigthSlots);
    }

    /// <summary>
    /// Occupies the appropriate slot with the crystal's type or enlarges a stack of that type.
    /// </summary>
    public void Include(Crystal crystal)
    {
        int templateID = crystal.Template.TemplateID;
        var crystalsOfType = GetCrystalsFor(templateID);

        if (crystalsOfType.Contains(crystal))
        {
            UnityEngine.Debug.LogWarning("Trying to include " + crystal.GetInstanceName() + " in the crystal inventory of " + ownerBuilding.GetInstanceName() + " even though it is already included! Ignoring. (Kim T.)");
            return;
        }

        // Only the first crystal of a type occupies the layout, at the slot index it already
        // carries, so the caller must set Item.SlotIndex first, for example from
        // FindFirstStackableIndex. Dictionary.Add throws if that slot is already mapped.
        if (crystalsOfType.Count < 1)
        {
            layout.Include(ref crystal.Item);
            // Read after layout.Include so the slot index used is the one just occupied.
            crystalTemplateIDsBySlotIndex.Add(crystal.Item.SlotIndex, templateID);
        }
        else
        {
            //
            // Just enlarge the existing stack.
            //

            crystal.Item.SlotIndex = crystalsOfType[0].Item.SlotIndex;
        }

        crystalsOfType.Add(crystal);
    }

    /// <summary>
    /// Deoccupies the appropriate slot with the crystal's type or reduces a stack.
    /// </summary>
    public void Exclude(Crystal crystal)
    {
        var crystalsOfType = GetCrystalsFor(crystal.Template.TemplateID);

        if (!crystalsOfType.Contains(crystal))
        {
            UnityEngine.Debug.LogWarning("Trying to exclude " + crystal.GetInstanceName() + " from the crystal inventory of " + ownerBuilding.GetInstanceName() + " even though it is already not included! Ignoring. (Kim T.)");
            return;
        }

        // Removed before the count check, so the count below is what remains.
        crystalsOfType.Remove(crystal);

        if (crystalsOfType.Count > 0)
        {
            //
            // Just shrink the existing stack.
            //

            layout.Exclude(ref crystal.Item);
            // The remaining first crystal re-occupies the slot, so it stays taken under that
            // crystal's item ID.
            layout.Include(ref crystalsOfType[0].Item);
        }
        else if (crystalsOfType.Count == 0)
        {
            //
            // Free the slot of the crystal type.
            //

            layout.Exclude(ref crystal.Item);
            // Once the last crystal of a type leaves, the slot is free again and its mapping goes.
            crystalTemplateIDsBySlotIndex.Remove(crystal.Item.SlotIndex);
        }
    }



    public int FindFirstUnoccupiedIndex()
    {
        return layout.FindFirstUnoccupiedIndex(1, 1);
    }

    /// <summary>
    /// True for a free slot, or for a slot already holding a stack of the same template; otherwise
    /// false.
    /// </summary>
    public bool CanBeSetAt(CrystalTemplate template, int slotIndex)
    {
        if (!layout.IsValidSlotIndex(slotIndex))
        {
            return false;
        }

        bool allUnoccupied = layout.AreAllUnoccupied(slotIndex, 1, 1, InventoryLayout.UnoccupiedID);
        if (allUnoccupied)
        {
            return true;
        }

        return (crystalTemplateIDsBySlotIndex.ContainsKey(slotIndex) && crystalTemplateIDsBySlotIndex[slotIndex] == template.TemplateID) ? true : allUnoccupied;
    }

    public Crystal GetFirstAt(int slotIndex)
    {
        if (!layout.IsValidSlotIndex(slotIndex))
        {
            return null;
        }

        var itemAt = new InventoryItem();

        bool found = layout.GetAt(slotIndex, ref itemAt);
        if (!found)
        {
            return null;
        }

        // The item ID found in the layout is used as the template ID key.
        if (!crystalsByTemplateID.ContainsKey(itemAt.ID))
        {
            return null;
        }

        var crystals = crystalsByTemplateID[itemAt.ID];
        if (crystals.Count > 0)
        {
            return crystals[0];
        }

        return null;
    }

    /// <summary>
    /// Does not check whether the target slot is free; CanBeSetAt answers that. Fails for invalid
    /// indices and for crystals not included.
    /// </summary>
    public bool MoveTo(Crystal crystal, int slotIndex)
    {
        if (!layout.IsValidSlotIndex(slotIndex))
        {
            return false;
        }

        if (!crystalsByTemplateID.ContainsKey(crystal.Template.TemplateID))
        {
            UnityEngine.Debug.LogWarning("Trying to move " + crystal.GetInstanceName() + " in the crystal inventory of " + ownerBuilding.GetInstanceName() + ", but it is not yet included! Ignoring. (Kim T.)");
            return false;
        }

        var crystalsOfType = crystalsByTemplateID[crystal.Template.TemplateID];
        if (!crystalsOfType.Contains(crystal))
        {
            UnityEngine.Debug.LogWarning("Trying to move " + crystal.GetInstanceName() + " in the crystal inventory of " + ownerBuilding.GetInstanceName() + ", but it is not yet included! Ignoring. (Kim T.)");
            return false;
        }

        // The old slot must be cleared and unmapped while SlotIndex still holds the old value.
        layout.Deoccupy(ref crystal.Item);
        crystalTemplateIDsBySlotIndex.Remove(crystal.Item.SlotIndex);
        crystal.Item.SlotIndex = slotIndex;
        layout.Occupy(ref crystal.Item);
        crystalTemplateIDsBySlotIndex[slotIndex] = crystal.Template.TemplateID;

        // Every crystal of the stack follows, so all of them keep the shared slot index.
        foreach (var stacked in crystalsOfType)
        {
            stacked.Item.SlotIndex = slotIndex;
        }

        return true;
    }



    /// <summary>
    /// Returns the slot of an existing stack, else the first free single slot, or -1 when none is
    /// free.
    /// </summary>
    public int FindFirstStackableIndex(CrystalTemplate template)
    {
        var crystalsOfType = GetCrystalsFor(template.TemplateID);

        if (crystalsOfType.Count > 0)
        {
            return crystalsOfType[0].Item.SlotIndex;
        }

        return layout.FindFirstUnoccupiedIndex(1, 1);
    }

    /// <summary>
    /// Fills the given list with all crystal instances stacked at that slot index.
    /// Returns success.
    /// </summary>
    public bool FetchAllFromStackAtIndex(int slotIndex, System.Collections.Generic.List<Crystal> result)
    {
        // The list is cleared even when the call fails.
        result.Clear();

        if (!crystalTemplateIDsBySlotIndex.ContainsKey(slotIndex))
        {
            return false;
        }

        int templateID = crystalTemplateIDsBySlotIndex[slotIndex];
        if (!crystalsByTemplateID.ContainsKey(templateID))
        {
            UnityEngine.Debug.LogWarning("Found template ID " + templateID + " at slot index " + slotIndex + " in the inventory of building " + ownerBuilding.GetInstanceName() + ", but it has no crystals attached! Ignoring. (Kim T.)");
            return false;
        }

        var crystals = crystalsByTemplateID[templateID];
        foreach (var crystal in crystals)
        {
            result.Add(crystal);
        }

        return true;
    }

    /// <summary>
    /// Returns the first crystal instance in the stack of that type.
    /// </summary>
    public Crystal GetFirstOfType(int templateID)
    {
        var crystalsOfType = GetCrystalsFor(templateID);
        if (crystalsOfType.Count > 0)
        {
            return crystalsOfType[0];
        }

        return null;
    }

    /// <summary>
    /// Returns how many crystal instances are stacked at that slot index.
    /// </summary>
    public int CountStackAtIndex(int slotIndex)
    {
        if (!crystalTemplateIDsBySlotIndex.ContainsKey(slotIndex))
        {
            return 0;
        }

        int templateID = crystalTemplateIDsBySlotIndex[slotIndex];
        if (!crystalsByTemplateID.ContainsKey(templateID))
        {
            UnityEngine.Debug.LogWarning("Found template ID " + templateID + " at slot index " + slotIndex + " in the inventory of building " + ownerBuilding.GetInstanceName() + ", but it has no crystals attached! Ignoring. (Kim T.)");
            return 0;
        }

        return crystalsByTemplateID[templateID].Count;
    }



    public InventoryLayout DebugGetLayout()
    {
        return layout;
    }



    /// <summary>
    /// Returns the crystal list of the given template ID.
    /// If no such list exists yet, a new one is created.
    /// </summary>
    private System.Collections.Generic.List<Crystal> GetCrystalsFor(int templateID)
    {
        System.Collections.Generic.List<Crystal> ret;

        // Creating on lookup means even read-only queries leave empty lists behind.
        if (!crystalsByTemplateID.ContainsKey(templateID))
        {
            ret = new System.Collections.Generic.List<Crystal>();
            crystalsByTemplateID.Add(templateID, ret);
        }
        else
        {
            ret = crystalsByTemplateID[templateID];
        }

        return ret;
    }
}
