/// <summary>
/// A grid of WidthSlots x HeightSlots slots, stored row by row, where each cell holds the ID of the
/// item covering it or UnoccupiedID. Public slot indices are offset by SlotBaseIndex.
/// </summary>
public sealed class InventoryLayout
{
    public const int UnoccupiedID = 0;



    /// <summary>
    /// All items that occupy parts of this layout.
    /// </summary>
    private readonly System.Collections.Generic.List<InventoryItem> items
        = new System.Collections.Generic.List<InventoryItem>();

    /// <summary>
    /// Maps the slot index in the layout to an item ID (greater than 0) if occupied.
    /// </summary>
    private int[] occupationMap = new int[1]; // Padding for Array#Resize



    public InventoryLayout()
    {
    }


    public System.Collections.Generic.List<InventoryItem> Items
    {
        get
        {
            return items;
        }
    }

    public int[] DebugOccupationMap
    {
        get
        {
            return occupationMap;
        }
    }



    public int WidthSlots
    {
        get;
        private set;
    }

    public int HeightSlots
    {
        get;
        private set;
    }

    public int SlotBaseIndex
    {
        get;
        private set;
    }

    public int FreeSlotCount
    {
        get;
        private set;
    }



    public void Initialize(int slotBaseIndex, int widthSlots, int heightSlots)
    {
        int maxSlots = widthSlots * heightSlots;
        // Resizing and then clearing every cell leaves the layout empty and fully free.
        System.Array.Resize(ref occupationMap, maxSlots);

        WidthSlots = widthSlots;
        HeightSlots = heightSlots;
        SlotBaseIndex = slotBaseIndex;
        FreeSlotCount = widthSlots * heightSlots;

        for (int i = 0; i < maxSlots; ++i)
        {
            occupationMap[i] = UnoccupiedID;
        }
    }

    public void GrowHeightTo(int heightSlots)
    {
        int newMaxSlots = WidthSlots * heightSlots;
        // heightSlots must not be smaller than HeightSlots, because the copy loop indexes newMap
        // up to the old length.
        int[] newMap = new int[newMaxSlots];

        // Growing a width-3 layout from 3 to 4 rows adds 3 free slots.
        FreeSlotCount += WidthSlots * (heightSlots - HeightSlots);
        HeightSlots = heightSlots;

        //
        // Old cells keep their contents...
        //
        int i = 0;
        // The width stays the same and rows are stored in order, so existing cells keep their
        // indices.
        for (; i < occupationMap.Length; ++i)
        {
            newMap[i] = occupationMap[i];
        }

        //
        // ...new cells are unoccupied.
        //
        for (; i < newMap.Length; ++i)
        {
            newMap[i] = UnoccupiedID;
        }

        occupationMap = newMap;
    }

    public bool IsValidSlotIndex(int slotIndex)
    {
        // With base 10 and a 3x3 layout, the valid indices are 10 to 18.
        slotIndex -= SlotBaseIndex;
        return (slotIndex >= 0 && slotIndex < occupationMap.Length);
    }

    /// <summary>
    /// Adds a new item at the instance's slot index.
    /// Does not yet check whether the requested space is free.
    /// </summary>
    public void Include(ref InventoryItem item)
    {
        items.Add(item);
        Occupy(ref item);
    }

    /// <summary>
    /// Removes the instance of given item ID from its slot index.
    /// </summary>
    public void Exclude(ref InventoryItem item)
    {
        Deoccupy(ref item);
        items.Remove(item);
    }

    public bool AreAllUnoccupied(int slotIndex, int width, int height,
        int ignoreItemID = UnoccupiedID)
    {
        Slot position = new Slot(slotIndex - SlotBaseIndex);
        CoordinatesFromIndex(ref position);

        return CheckOccupation(position, width, height, ignoreItemID, false);
    }

    public void Occupy(ref InventoryItem item)
    {
        Slot position = new Slot(item.SlotIndex - SlotBaseIndex);
        CoordinatesFromIndex(ref position);

        // Assumes the item's rectangle lies inside the layout. FreeSlotCount drops by the full
        // area without checking what the cells held.
        int slotCountY = position.Y + item.Height;
        int slotStartX = position.X;
        int slotCountX = slotStartX + item.Width;

        while (position.Y < slotCountY)
        {
            position.X = slotStartX;
            while (position.X < slotCountX)
            {
                CoordinatesToIndex(ref position);
                occupationMap[position.Index] = item.ID;
                ++position.X;
            }

            ++position.Y;
        }

        FreeSlotCount -= (item.Width * item.Height);
    }

    public void Deoccupy(ref InventoryItem item)
    {
        Slot position = new Slot(item.SlotIndex - SlotBaseIndex);
        CoordinatesFromIndex(ref position);

        int slotStartX = position.X;
        int slotCountX = slotStartX + item.Width;
        int slotCountY = position.Y + item.Height;

        while (position.Y < slotCountY)
        {
            position.X = slotStartX;
            while (position.X < slotCountX)
            {
                CoordinatesToIndex(ref position);
                // Cells are cleared whatever ID they hold.
                occupationMap[position.Index] = UnoccupiedID;
                ++position.X;
            }

            ++position.Y;
        }

        FreeSlotCount += (item.Width * item.Height);
    }

    public bool GetAt(int slotIndex, ref InventoryItem result)
    {
        // The index is not range-checked here, so callers check IsValidSlotIndex first.
        int itemID = occupationMap[slotIndex - SlotBaseIndex];

        if (itemID <= UnoccupiedID)
        {
            InventoryItem.Invalidate(ref result);
            return false;
        }

        foreach (var item in items)
        {
            if (item.ID == itemID)
            {
                result = item;
                return true;
            }
        }

        //
        // Should never happen.
        //
        InventoryItem.Invalidate(ref result);
        return false;
    }

    /// <summary>
    /// Returns a valid slot index with all dimensions that are free
    /// or -1 if there's not enough free space.
    /// The index is measured in slots, with the top left slot as the origin of the map.
    /// </summary>
    public int FindFirstUnoccupiedIndex(int width, int height)
    {
        // Quick exit when the free slots cannot hold the area, whatever their arrangement.
        if (FreeSlotCount < width * height)
        {
            //
            // No more space in the entire inventory.
            //

            return -1;
        }

        Slot position = new Slot();
        // With width 3 and an item width of 2, x runs 0 to 1.
        int maxX = WidthSlots - width + 1; // "+1" delimits to a plain count.
        int maxY = HeightSlots - height + 1;

        // The scan runs row by row, left to right, so the topmost, then leftmost, fit wins.
        for (position.Y = 0; position.Y < maxY; ++position.Y)
        {
            for (position.X = 0; position.X < maxX; ++position.X)
            {
                //
                // Check if any occupied cells are within the range.
                //
                
                bool allFree = CheckOccupation(position, width, height, UnoccupiedID, false);

                if (allFree)
                {
                    CoordinatesToIndex(ref position);
                    return (position.Index + SlotBaseIndex);
                }
            }
        }

        return -1;
    }



    /// <summary>
    /// Returns !returnOnOccupied if all covered cells are unoccupied.
    /// Cells that hold ignoreItemID are treated as unoccupied.
    /// When at least one checked cell is occupied by another item, or the area exceeds the layout, the function bails and returns returnOnOccupied.
    /// </summary>
    private bool CheckOccupation(Slot slot, int width, int height, int ignoreItemID, bool returnOnOccupied)
    {
        //
        // ATTENTION: Must occur: position.X + width <= WidthSlots, position.Y + height <= HeightSlots
        //

        int startX = slot.X;
        int maxX = startX + width;
        int maxY = slot.Y + height;

        // An area reaching past the layout counts as occupied.
        if (maxX > WidthSlots || maxY > HeightSlots)
        {
            return returnOnOccupied;
        }

        while (slot.Y < maxY)
        {
            slot.X = startX;
            while (slot.X < maxX)
            {
                CoordinatesToIndex(ref slot);

                int id = occupationMap[slot.Index];
                // IDs at or below UnoccupiedID count as free.
                if (id > UnoccupiedID && id != ignoreItemID)
                {
                    return returnOnOccupied;
                }

                ++slot.X;
            }

            ++slot.Y;
        }

        return !returnOnOccupied;
    }

    private void CoordinatesToIndex(ref Slot position)
    {
        position.Index = (position.Y * WidthSlots + position.X); // Measured in slots.
    }

    private void CoordinatesFromIndex(ref Slot position)
    {
        // With width 3, index 7 gives y = 2 and x = 1.
        position.Y = position.Index / WidthSlots;
        position.X = position.Index % WidthSlots;
    }



    private struct Slot
    {
        public int Y;
        public int X;
        public int Index;

        public Slot(int index)
        {
            // Coordinates stay -1 until CoordinatesFromIndex fills them.
            Y = -1;
            X = -1;
            Index = index;
        }

        public Slot(int x, int y)
        {
            Y = y;
            X = x;
            Index = -1;
        }
    }
}
