using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Static session state: player, opponent, replay list, cached storage totals and the building
/// stash. Values persist until Initialize resets them.
/// </summary>
public static class GameState
{
    /// <summary>
    /// Upper bound for the stash counter after InitializeStash finds stashed buildings, so the next
    /// stashed building gets -257 or lower. With nothing stashed, the counter stays at -255 and the
    /// first stash index is -256.
    /// </summary>
    public const int StashedStartIndex = -256;
    /// <summary>
    /// Fill and capacity summed over every storage building of one resource.
    /// </summary>
    public sealed class StorageState
    {
        public int TotalFill;
        public int TotalCapacity;
    }

    /// <summary>
    /// Returns the current storage state of banana for the player.
    /// </summary>
    public static StorageState CurrentPlayerBanana { get; private set; }

    /// <summary>
    /// Returns the current storage state of iron for the player.
    /// </summary>
    public static StorageState CurrentPlayerIron { get; private set; }

    /// <summary>
    /// Returns the current storage state of oxygen for the player.
    /// </summary>
    public static StorageState CurrentPlayerOxygen { get; private set; }

    /// <summary>
    /// Returns the current list for replays.
    /// </summary>
    public static List<ReplayBattleDAO> ReplayList
    {
        get { return replayList; }
    }

    /// <summary>
    /// Returns the user's essential data.
    /// </summary>
    public static User Player
    {
        get { return player; }
    }

    /// <summary>
    /// Returns the player's base layout.
    /// </summary>
    public static BaseLayout PlayerBaseLayout
    {
        get { return player.BaseLayout; }
    }

    /// <summary>
    /// Returns the opponent's essential data.
    /// </summary>
    public static User Opponent
    {
        get { return opponent; }
    }

    /// <summary>
    /// MUST be called when starting or resuming a game session!
    /// Tightly integrated to the game's inner working, this initializes all parts
    /// of game that are involved with the notion of a game session and being able to play
    /// the game.
    /// </summary>
    /// <param name="userDAO">The user's data access object for the current session.</param>
    /// <param name="battles">A series of the last battles.</param>
    public static void Initialize( UserDAO userDAO, Collection<ReplayBattleDAO> battles )
    {
        // Fresh objects replace the previous session's totals. They stay at zero until
        // UpdatePlayerStorageStates runs.
        CurrentPlayerBanana = new StorageState();
        CurrentPlayerIron = new StorageState();
        CurrentPlayerOxygen = new StorageState();

        // The stash is rebuilt later by InitializeStash from the buildings' negative cell indices,
        // so old entries and pending requests are dropped here.
        lowestStashIndex = -255;
        buildingStash.Clear();
        pendingStashBuildings.Clear();

        player.Initialize( userDAO );
        replayList.Clear();

        // Copies the battles, so later changes to the caller's collection do not reach ReplayList.
        // A null battles throws here.
        foreach( ReplayBattleDAO b in battles )
        {
            replayList.Add( b );
        }

        MasterTimer.RegisterCallback( GlobalBuffTimerCallback, 1, MasterTimer.Mode.Realtime );
		Tracker.BeginSession ();

    }

    /// <summary>
    /// Sets the player's base layout.
    /// </summary>
    public static void SetPlayerBaseLayout( BaseLayout baseLayout )
    {
        // InitializeStash runs after SetUpBase because it scans player.Buildings for negative cell
        // indices.
        player.SetUpBase( baseLayout );
        InitializeStash();
    }

    /// <summary>
    /// Cyclic callback for ticking player buffs in real time.
    /// </summary>
    public static void GlobalBuffTimerCallback( int secondsSinceLastTick )
    {
        // A negative count would wrap to a very large uint, so the tick must report zero or more
        // seconds.
        uint amount = (uint)secondsSinceLastTick;
        player.UpdateGlobalBuffs( amount );
    }

    /// <summary>
    /// Returns the first currency the player is short of, checked in the order banana, iron,
    /// oxygen, premium, energy. Returns None if all suffice. Amounts of zero or less are never
    /// checked. Example: banana 50 against a fill of 40 returns Banana even if iron is also short.
    /// </summary>
    public static Currencies PlayerMissesCurrency(
        int energy, int iron, int oxygen, int banana, int premium )
    {
        // Only true before the first Initialize. After that, the totals are whatever the last
        // UpdatePlayerStorageStates call left.
        if( CurrentPlayerBanana == null )
        {
            UpdatePlayerStorageStates();
        }

        if( banana > 0 && CurrentPlayerBanana.TotalFill < banana )
        {
            return Currencies.Banana;
        }
        if( iron > 0 && CurrentPlayerIron.TotalFill < iron )
        {
            return Currencies.Iron;
        }
        if( oxygen > 0 && CurrentPlayerOxygen.TotalFill < oxygen )
        {
            return Currencies.Oxygen;
        }
        if( premium > 0 && player.DAO.powerCore < premium )
        {
            return Currencies.Premium;
        }
		// Energy is read live from the main reactor rather than from a cached storage state.
		if( energy > 0 && player.MainReactor.ResourceAmount < energy )
        {
            return Currencies.Energy;
        }

        return Currencies.None;
    }

    /// <summary>
    /// Recomputes the three cached totals from the current buildings. Call it after fill levels,
    /// capacities or the building list change. Energy needs no cache because it is read on demand.
    /// </summary>
    public static void UpdatePlayerStorageStates()
    {
        UpdatePlayerStorageState( Currencies.Iron );
        UpdatePlayerStorageState( Currencies.Banana );
        UpdatePlayerStorageState( Currencies.Oxygen );
    }

    /// <summary>
    /// currencyId is the integer value of Currencies. Unknown ids and None return false. Storage
    /// currencies compare against the cached totals, so they are only as current as the last
    /// UpdatePlayerStorageStates.
    /// </summary>
    public static bool PlayerHasResource( int currencyId, int amount )
    {
        switch( currencyId )
        {
            case (int) Currencies.Banana:
                return CurrentPlayerBanana.TotalFill >= amount;

            case (int) Currencies.Oxygen:
                return CurrentPlayerOxygen.TotalFill >= amount;

            case (int) Currencies.Iron:
                return CurrentPlayerIron.TotalFill >= amount;

            case (int)Currencies.Energy:
                return player.MainReactor.ResourceAmount >= amount;

            case (int) Currencies.Premium:
                return player.DAO.powerCore >= amount;

            default:
                return false;
        }
    }

    /// <summary>
    /// Storage currencies return the shared cached object, so callers see later updates. Energy
    /// builds a new snapshot on each call. Premium and None return null.
    /// </summary>
    public static StorageState GetStorageValues( Currencies currency )
    {
        StorageState state = null;

        switch( currency )
        {
            case Currencies.Iron:
            state = GameState.CurrentPlayerIron;
            break;

            case Currencies.Banana:
            state = GameState.CurrentPlayerBanana;
            break;

            case Currencies.Oxygen:
            state = GameState.CurrentPlayerOxygen;
            break;

            case Currencies.Energy:
            state = new StorageState();
            state.TotalFill = player.MainReactor.ResourceAmount;
            state.TotalCapacity = GetPlayerEnergyCapacity();
            break;
        }

        return state;
    }

    /// <summary>
    /// Example: a template capacity of 1000 with a buff of 0.25 gives ceil(1000 * 1.25) = 1250. Any
    /// fractional capacity is rounded up.
    /// </summary>
    public static int GetPlayerEnergyCapacity()
    {
        Building building = player.MainReactor;
        float final = building.Template.Capacity
            * ( 1.0f + player.GetBuffValue( building, Properties.ResourceCapacity ) );
        return Mathf.CeilToInt( final );
    }

    /// <summary>
    /// Returns the amount of premium clearly reserved for the amount of resource given.
    /// </summary>
    /// <param name="currency">A currency value, valid values are within the ranges of the enum
    /// Currencies.</param>
    /// <param name="amount">An amount. Always valid.</param>
    public static int GetPremiumCost( Currencies currency, int amount )
    {
        float basePremiums;

        switch( currency )
        {
            case Currencies.Banana:
            basePremiums = GameConfiguration.PremiumPerBanana;
            break;

            case Currencies.Oxygen:
            basePremiums = GameConfiguration.PremiumPerOxygen;
            break;
            
            case Currencies.Iron:
            basePremiums = GameConfiguration.PremiumPerIron;
            break;

            case Currencies.Energy:
            basePremiums = GameConfiguration.PremiumPerEnergy;
            break;
            
            // Premium, None and any other value land here. Callers must treat -1 as meaning no
            // price.
            default:
            Debug.LogError("Requesting premium cost calculation for unknown currency ID " +
                currency + "! Returning -1. (Sam K.)");
            return -1;
        }

        float premiumScalar = GeneralHelper.PiecewiseLinear(
            GameConfiguration.ResourceTiers,
            GameConfiguration.ResourceTiersFactor,
            amount );

        return Mathf.CeilToInt( basePremiums * premiumScalar );

    }

    /// <summary>
    /// Tracker for the amount of resources per resource type for the entire player
    /// state. This may be called when input resources for the player might have changed,
    /// for instance after a battle.
    /// </summary>
    private static void UpdatePlayerStorageState( Currencies currency )
    {
        // Energy and Premium have no storage buildings and leave every state untouched.
        StorageState state = null;
        int buildingTemplateID = -1;

        switch( currency )
        {
            case Currencies.Iron:
            state = CurrentPlayerIron;
            buildingTemplateID = BuildingTypes.IronStorage;
            break;

            case Currencies.Banana:
            state = CurrentPlayerBanana;
            buildingTemplateID = BuildingTypes.BananaStorage;
            break;

            case Currencies.Oxygen:
            state = CurrentPlayerOxygen;
            buildingTemplateID = BuildingTypes.OxygenTank;
            break;

            default:
            return;
        }

        // Reset before summing, so repeated calls do not accumulate.
        state.TotalFill = 0;
        state.TotalCapacity = 0;

        foreach( Building building in player.Buildings )
        {
            // Buildings without a DAO contribute neither fill nor capacity. Each capacity is
            // rounded up on its own before summing, so two buildings of 100.5 give 202, not 201.
            if( building.Template.TypeID == buildingTemplateID && building.DAO != null )
            {
                state.TotalFill += building.DAO.fill_level;
                int maximum = Mathf.CeilToInt( building.Template.Capacity *
                    ( 1.0f + player.GetBuffValue( building, Properties.ResourceCapacity ) ) );
                state.TotalCapacity += maximum;
            }
        }
    }

    /// <summary>
    /// Creates a new building with the given template id that belongs to the active user.
    /// 
    /// A user's building may be accessed by referencing the "Buildings" property.
    /// </summary>
    public static Building CreatePlayerBuilding( BuildingTemplate buildingTemplate )
    {
        return player.CreateBuilding( buildingTemplate );
    }

    /// <summary>
    /// Attempts to search for a user's instanciated building by ID. (DB-ID, not slot index)
    /// Returns null if the building could not be found.
    /// </summary>
    public static Building FindPlayerBuilding( int buildingID )
    {
        return player.FindBuilding( buildingID );
    }

    /// <summary>
    /// Attempts to return the first user's building of the given type ID.
    /// Returns null if nothing could be found.
    /// </summary>
    public static Building FindFirstPlayerBuildingOfType( int typeID )
    {
        return player.FindFirstBuildingOfType( typeID );
    }

    /// <summary>
    /// Update any buildings in the DB to be the same as what is in the update data.
    /// Update the building views for everything that has a view.
    /// </summary>
    /// <param name="buildingDAOs"></param>
    public static void UpdatePlayerBuildings( Collection<BuildingDAO> buildingDAOs )
    {
        Building building;
        
        // Each DAO id must belong to a building the player already has.
        foreach (BuildingDAO buildingDAO in buildingDAOs)
        {
            building = player.FindBuilding(buildingDAO.id);
            Debug.Log("Updating player building " + building.GetInstanceName() + ".");
            building.SetData(buildingDAO);
            
            // Buildings without a view get the new data but no visual refresh.
            if (building.View != null)
            {
                building.View.GetComponent<BuildingView>().UpdateStatus();
            }
        }
    }

    #region Units
    /// <summary>
    /// Creates a new unit with the given template id that belongs to the active user.
    /// 
    /// A user's unit may be accessed by referencing the "Units" property.
    /// </summary>
    public static Unit CreatePlayerUnit( UnitTemplate unitTemplate )
    {
        return player.CreateUnit( unitTemplate );
    }

    /// <summary>
    /// Destroys the unit instance in the player's state.
    /// </summary>
    public static void DestroyPlayerUnit( Unit unit )
    {
        player.DestroyUnit( unit );
    }

    /// <summary>
    /// Attempts to search for a user's instanciated unit by ID.
    /// Returns null if the unit could not be found.
    /// </summary>
    public static Unit FindPlayerUnit( int unitID )
    {
        return player.FindUnit( unitID );
    }
    #endregion

    #region Crystals
    public static void RemovePlayerCrystal( Crystal c )
    {
        player.RemoveCrystal( c );
    }

    /// <summary>
    /// Evaluates the crystals won in battle.
    /// </summary>
    /// <param name="crystalLoot">A crystal loot struct. Can be null, in which case this method
    /// does nothing.</param>
    public static void EvaluatePlayerLoot( CrystalLootDAO crystalLoot )
    {
        // Null loot or a null stack list leaves XP and the inventory unchanged.
        if( crystalLoot == null || crystalLoot.crystalStacks == null )
        {
            return;
        }

        // The player must own a crystal reactor. All loot goes to the first one found.
        int inventoryId = FindFirstPlayerBuildingOfType(
            BuildingTypes.CrystalReactor ).ID;
        BuildingCrystalInventory inventory = FetchPlayerBuildingCrystalInventory( inventoryId );
        if( inventory == null )
        {
            Debug.LogWarning( "Failed to fetch crystal inventory of building ID " + inventoryId +
                "! Ignoring. (Sam K.)" );
            return;
        }

        // Counted first only to size the list. A stack amount of zero or less adds no crystals.
        int individualCrystalCount = 0;
        foreach( CrystalStackDAO stack in crystalLoot.crystalStacks )
        {
            individualCrystalCount += stack.amount;
        }

        List<Crystal> crystals = new List<Crystal>( individualCrystalCount );
        int xpEarned = 0;
        foreach( CrystalStackDAO stack in crystalLoot.crystalStacks )
        {
            CrystalTemplate template = TemplateDB.GetCrystalTemplateByID( stack.crystal_ref );

            for( int i = 0; i < stack.amount; ++i )
            {
                Crystal crystal = player.CreateCrystal( template );
                crystal.SetData( stack );
                crystals.Add( crystal );
                LootDropper.ActiveInstance.DropCrystalLoot( crystal );

                // XP per crystal doubles with each template level: level 1 gives 1, level 3 gives
                // 4, level 5 gives 16.
                xpEarned += Mathf.FloorToInt( Mathf.Pow( 2.0f,
                    crystal.Template.Level - 1 ) );
            }
        }

        PlayerStats.ActiveInstance.UpdateXp( xpEarned );

        // Grown before placement, so the slot checks below see the enlarged grid.
        inventory.GrowHeigthFor( crystals );

        foreach( Crystal c in crystals )
        {
            // The slot index from the loot data is kept when it is usable; otherwise the first
            // stackable slot is taken. A crystal with no such slot still counts toward XP but is
            // not included in the inventory.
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

    /// <summary>
    /// Attempts to search for a user's instanciated crystal by ID.
    /// Returns null if the crystal could not be found.
    /// </summary>
    public static Crystal FindPlayerCrystal( int crystalID )
    {
        return player.FindCrystal( crystalID );
    }
    #endregion

    #region Inventories / Unit Storage
    /// <summary>
    /// Opens a unit inventory for a building and returns it.
    /// </summary>
    /// <param name="building">The owner of the inventory. Must be configured for the inventory to exist
    /// (e.g. has a number of slots).</param>
    /// <returns>Null if the building is not configured properly for the inventory to exist.</returns>
    public static BuildingUnitInventory CreatePlayerBuildingUnitInventory( Building building )
    {
        BuildingTemplate template = building.Template;
        // Only space carriers and hangars with at least one slot get a unit inventory.
        if( template.Slots <= 0 || ( template.TypeID != BuildingTypes.SpaceCarrier
            && template.TypeID != BuildingTypes.Hangar ) )
        {
            return null;
        }
        return player.CreateBuildingUnitInventory( building );
    }

    /// <summary>
    /// Fetches an inventory.
    /// </summary>
    public static BuildingUnitInventory FetchPlayerBuildingUnitInventory( int buildingID )
    {
        return player.FetchBuildingUnitInventory( buildingID );
    }

    /// <summary>
    /// Tests inventory availability.
    /// </summary>
    /// <param name="unitTemplate">Important for getting the unit 2-dimensional
    /// measurements right.</param>
    /// <returns>-1 if no free slot could be found.</returns>
    public static int FindFirstUnoccupiedPlayerInventoryUnitSlotIndexFor( UnitTemplate unitTemplate, int buildingID )
    {
        BuildingUnitInventory inventory = player.FetchBuildingUnitInventory( buildingID );
        if( inventory == null )
        {
            return -1;
        }

        int width, height;
        // The slot count becomes a width and height, so the search looks for a free rectangle of
        // that size.
        Unit.SlotCountToDimensions( unitTemplate.Slots, out width, out height );

        return inventory.FindFirstUnoccupiedIndexFor( width, height );
    }

    /// <summary>
    /// Tests whether or not at specified index a unit can be placed.
    /// </summary>
    /// <param name="unit">The unit in question.</param>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    public static bool CanPlayerInventoryUnitBePlacedAt( Unit unit, int buildingID, int slotIndex )
    {
        BuildingUnitInventory inventory = player.FetchBuildingUnitInventory( buildingID );
        if( inventory == null )
        {
            return false;
        }

        return inventory.CanBeSetAt( unit, slotIndex );
    }

    /// <summary>
    /// Moves a viable unit within its owning unit inventory to another slot.
    /// </summary>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    /// <returns>Whether or not the unit could be moved.</returns>
    public static bool MovePlayerInventoryUnitTo( int unitID, int slotIndex )
    {
        Unit unit = player.FindUnit( unitID );
        if( unit == null )
        {
            Debug.LogWarning( "Trying to move a unit with the invalid ID " + unitID
                + "! Ignoring. (Sam K.)" );
            return false;
        }
        // A unit moves only within the inventory of the building its DAO currently references.
        int buildingID = unit.DAO.building_ref;
        BuildingUnitInventory inventory = player.FetchBuildingUnitInventory( buildingID );
        if( inventory == null )
        {
            return false;
        }
        return inventory.MoveTo( unit, slotIndex );
    }

    /// <summary>
    /// Transfers a unit from one inventory to another.
    /// </summary>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    /// <returns>Whether or not the unit could be transfer.</returns>
    public static bool TransferPlayerInventoryUnitTo( int unitID, int destinationBuildingID, int slotIndex )
    {
        Unit unit = player.FindUnit( unitID );
        if( unit == null )
        {
            Debug.LogWarning( "Trying to transfer a unit with the invalid ID " + unitID
                + "! Ignoring. (Sam K.)" );
            return false;
        }
        int buildingID = unit.DAO.building_ref;
        BuildingUnitInventory origin = player.FetchBuildingUnitInventory( buildingID );
        BuildingUnitInventory destination = player.FetchBuildingUnitInventory( destinationBuildingID );
        if( origin == null || destination == null )
        {
            return false;
        }

        // Exclude runs while SlotIndex still holds the origin slot. The new index is set only
        // between removal and inclusion. Returns true whenever both inventories exist.
        origin.Exclude( unit );
        unit.Item.SlotIndex = slotIndex;
        destination.Include( unit );

        return true;
    }

    /// <summary>
    /// Opens a crystal inventory for a building and returns it.
    /// </summary>
    /// <param name="building">The owner of the inventory. Must be configured for the inventory to exist
    /// (e.g. has a number of slots).</param>
    /// <returns>Null if the building is not configured properly for the inventory to exist.</returns>
    public static BuildingCrystalInventory CreatePlayerBuildingCrystalInventory( Building building )
    {
        BuildingTemplate template = building.Template;
        // Only crystal reactors with at least one slot get a crystal inventory.
        if( template.Slots <= 0 || template.TypeID != BuildingTypes.CrystalReactor )
        {
            return null;
        }
        return player.CreateBuildingCrystalInventory( building );
    }

    /// <summary>
    /// Fetches an inventory.
    /// </summary>
    public static BuildingCrystalInventory FetchPlayerBuildingCrystalInventory( int buildingID )
    {
        return player.FetchBuildingCrystalInventory( buildingID );
    }

    /// <summary>
    /// Tests inventory availability.
    /// </summary>
    /// <returns>-1 if no free slot could be found.</returns>
    public static int FindFirstUnoccupiedPlayerInventoryCrystalSlotIndex( int buildingID )
    {
        BuildingCrystalInventory inventory = player.FetchBuildingCrystalInventory( buildingID );
        if( inventory == null )
        {
            return -1;
        }

        return inventory.FindFirstUnoccupiedIndex();
    }

    /// <summary>
    /// Tests for stackable unoccupied place.
    /// </summary>
    /// <param name="crystalTemplate">Important for getting the relevant EP overfill
    /// &amp; color of the potentially stackable index right.</param>
    /// <returns>-1 if no free slot could be found.</returns>
    public static int FindFirstStackablePlayerInventoryCrystalSlotIndex( CrystalTemplate crystalTemplate,
        int buildingID )
    {
        BuildingCrystalInventory inventory = player.FetchBuildingCrystalInventory( buildingID );
        if( inventory == null )
        {
            return -1;
        }
        return inventory.FindFirstStackableIndex( crystalTemplate );
    }

    /// <summary>
    /// Tests whether or not at specified index a crystal can be placed.
    /// </summary>
    /// <param name="template">The crystal's template in question.</param>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    public static bool CanPlayerInventoryCrystalBePlacedAt( CrystalTemplate template,
        int buildingID, int slotIndex )
    {
        BuildingCrystalInventory inventory = player.FetchBuildingCrystalInventory( buildingID );
        if( inventory == null )
        {
            return false;
        }

        return inventory.CanBeSetAt( template, slotIndex );
    }

    /// <summary>
    /// Moves a viable crystal within its owning crystal inventory to another slot.
    /// </summary>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    /// <returns>Whether or not the crystal could be moved.</returns>
    public static bool MovePlayerInventoryCrystalTo( int crystalID, int slotIndex )
    {
        Crystal crystal = player.FindCrystal( crystalID );
        if( crystal == null )
        {
            return false;
        }
        BuildingCrystalInventory inventory = player.FetchBuildingCrystalInventory(
            crystal.CrystalDAO.building_ref );
        if( inventory == null )
        {
            return false;
        }
        return inventory.MoveTo( crystal, slotIndex );
    }

    /// <summary>
    /// Transfers a crystal from one inventory to another.
    /// </summary>
    /// <param name="slotIndex">The supplied slot index is declared as the lower-left corner
    /// of the bottom-left moving box.</param>
    /// <returns>Whether or not the crystal could be transfer.</returns>
    public static bool TransferPlayerInventoryCrystalTo( int crystalID, int buildingID, int slotIndex )
    {
        Crystal crystal = player.FindCrystal( crystalID );
        if( crystal == null )
        {
            return false;
        }

        BuildingCrystalInventory origin = player.FetchBuildingCrystalInventory(
            crystal.CrystalDAO.building_ref );
        BuildingCrystalInventory destination = player.FetchBuildingCrystalInventory( buildingID );
        if( origin == null || destination == null )
        {
            return false;
        }

        // Same order as the unit transfer: remove using the old slot, then set the new slot and
        // include.
        origin.Exclude( crystal );
        crystal.Item.SlotIndex = slotIndex;
        destination.Include( crystal );

        return true;
    }

    public static void FindSlottedPlayerBuildingCrystals( int buildingId,
        List<Crystal> fillThis )
    {
        player.FindSlottedBuildingCrystals( buildingId, fillThis );
    }

    public static void FindSlottedPlayerUnitCrystals( int unitId,
        List<Crystal> fillThis )
    {
        player.FindSlottedUnitCrystals( unitId, fillThis );
    }
    #endregion

    #region Stash
    /// <summary>
    /// Returns the number of buildings in the stash.
    /// </summary>
    public static int GetStashedCount()
    {
        return buildingStash.Count;
    }

    /// <summary>
    /// Sends a command to the server to move the passed Building
    /// to the stash.
    /// </summary>
    public static void AddToStash( Building building )
    {
        if( building == null )
        {
            return;
        }
        
        if( building.Template.TypeID == BuildingTypes.MainReactor )
        {
            Debug.LogWarning( "Cannot stash the main reactor! Ignoring." );
            return;
        }

        BaseLayout layout = player.BaseLayout;

        // Refuses if removing the building would leave the layout invalid, or if a request for it
        // is still unanswered. The pending map holds only one entry per building.
        if( !layout.IsValidIfDeoccupied( building.CellIndex ) || IsPendingResponse( building.ID ) )
        {
            return;
        }

        Debug.Log( "Adding " + building.GetInstanceName() + " into the stash!" );

        int buildingId = building.ID;
        bool isUnsaved = buildingId < 0;
        // Captured before CellIndex is overwritten below; it is the value stored for a rollback.
        int formerIndex = building.CellIndex;

        buildingStash.Add( building );
        layout.Exclude( building );
        
        // Pre-decrement hands out a new, lower index each time. With the counter at -256, the
        // building gets -257.
        building.CellIndex = --lowestStashIndex;

        if( !isUnsaved )
        {
            Debug.Log( "Requesting the stashing of building with ID " + buildingId +
                " from cell index " + formerIndex + " to stash index " + building.CellIndex + "." );

            // The callback deregisters itself on the first move response, so it is registered once
            // per request.
            CommandProcessor.RegisterCallback( typeof( ClientCmdBuildingMoveResp ),
                BuildingStashCallback );
            
            pendingStashBuildings.Add( building.ID, formerIndex );
            ServerQueue.PushToServer( new ServerCmdBuildingMove( buildingId, building.CellIndex ) );
        }
    }

    /// <summary>
    /// Sends a command to the server to move the building at the stash's
    /// position index from the stash to the base.
    /// </summary>
    public static void RemoveFromStash( int index )
    {
        // Out-of-range indices are ignored.
        if( index >= buildingStash.Count || index < 0 )
        {
            return;
        }

        Building building = buildingStash[ index ];
        BaseLayout layout = player.BaseLayout;
        if( IsPendingResponse( building.ID ) )
        {
            return;
        }

        int formerIndex = building.CellIndex;
        // Takes the first free cell. If none is free (-1), the stash index is restored and nothing
        // else changes.
        building.CellIndex = layout.FindFirstUnoccupiedIndex();
        if( building.CellIndex < 0 )
        {
            building.CellIndex = formerIndex;
            return;
        }

        Debug.Log( "Removing " + building.GetInstanceName() + " from the stash!" );

        int buildingId = building.ID;
        bool isUnsaved = buildingId < 0;

        buildingStash.RemoveAt( index );
        layout.Include( building );
        
        // The counter moves back up only when the building held the lowest index. Gaps left by
        // other removals are not reused.
        if( formerIndex == lowestStashIndex )
        {
            ++lowestStashIndex;
        }

        if( !isUnsaved )
        {
            Debug.Log( "Requesting the destashing of building with ID " + buildingId +
                " from stash index " + formerIndex + " to cell index " + building.CellIndex + "." );

            CommandProcessor.RegisterCallback( typeof( ClientCmdBuildingMoveResp ),
                BuildingStashCallback );

            // Stores the stash index, so a refused destash can put the building back there.
            pendingStashBuildings.Add( building.ID, formerIndex );
            ServerQueue.PushToServer( new ServerCmdBuildingMove( buildingId, building.CellIndex ) );
        }
    }

    /// <summary>
    /// Returns true if the building is Pending a server response.
    /// </summary>
    public static bool IsPendingResponse( int buildingID )
    {
        return pendingStashBuildings.ContainsKey( buildingID );
    }

    /// <summary>
    /// Transfers negatively indexed buildings into the stasheroni. Buildings
    /// from server that are as negative as the stash index don't even deserve
    /// to see the light of day!
    /// </summary>
    private static void InitializeStash()
    {
        List<Building> stashables = new List<Building>( player.Buildings.Count - 1
            /* subtract the main reactor */ );
        int greatestStashIndex = int.MinValue;
        int leastStashIndex = 0;

        foreach( Building building in player.Buildings )
        {
            if( building.CellIndex >= 0 )
            {
                continue;
            }
            if( building.CellIndex > greatestStashIndex )
            {
                greatestStashIndex = building.CellIndex;
            }
            if( building.CellIndex < leastStashIndex )
            {
                leastStashIndex = building.CellIndex;
            }

            stashables.Add( building );
        }
        
        if( stashables.Count <= 0 )
        {
            return;
        }

        // The array spans the whole index range so that position gives the order. Example: indices
        // -257 and -260 give a length of 4, with slots 0 and 3 used. If two buildings share an
        // index, only the last one is kept.
        Building[] aesop = new Building[ 1 + greatestStashIndex - leastStashIndex ];

        foreach( Building building in stashables )
        {
            aesop[ greatestStashIndex - building.CellIndex ] = building;
        }

        foreach( Building building in aesop )
        {
            if( building == null )
            {
                continue;
            }
            buildingStash.Add( building );
            Debug.Log( "Transfered " + building.GetInstanceName() + " into the stash!" );
        }

        // New stash indices continue below the lowest one found, but never above
        // StashedStartIndex.
        lowestStashIndex = leastStashIndex;
        if( lowestStashIndex > StashedStartIndex )
        {
            lowestStashIndex = StashedStartIndex;
        }
    }

    /// <summary>
    /// Handles one move response. It deregisters at once and ignores buildings with no pending
    /// entry. On an error code, it reverses the local move using the stored index.
    /// </summary>
    private static void BuildingStashCallback( BaseClientCmd command, UnityEngine.Object parameter )
    {
        CommandProcessor.DeregisterCallback( typeof( ClientCmdBuildingMoveResp ),
            BuildingStashCallback );

        ClientCmdBuildingMoveResp response = (ClientCmdBuildingMoveResp) command;
        int buildingID = response.buildingId;

        if( !pendingStashBuildings.ContainsKey( buildingID ) )
        {
            return;
        }

        if( response.ErrorCode == (int) ErrorCode.NoError )
        {
            Debug.Log( "Server has accepted the de-/stashing of the building with ID "
                + buildingID + "." );
        }
        else
        {
            Debug.Log( "Server has denied the de-/stashing of the building with ID "
                + buildingID + "." );
            BaseLayout layout = BaseConstruction.ActiveInstance.HomeBaseLayout;
            Building building = FindPlayerBuilding( buildingID );
            // A non-negative cell index means a destash was refused, so the building goes back to
            // its stash index. Otherwise a refused stash returns it to its former cell.
            if( building.CellIndex >= 0 )
            {
                layout.Exclude( building );
                building.CellIndex = pendingStashBuildings[ buildingID ];
                buildingStash.Add( building );
                
                // Keeps the counter at or below the restored index, so that index is not handed
                // out again.
                if( building.CellIndex < lowestStashIndex )
                {
                    lowestStashIndex = building.CellIndex;
                }
            }
            else
            {
                building.CellIndex = pendingStashBuildings[ buildingID ];
                buildingStash.Remove( building );
                layout.Include( building );
            }
        }

        // Removing the entry lets the building be stashed or destashed again.
        pendingStashBuildings.Remove( buildingID );
    }
    #endregion

    #region Private Fields

    /// <summary>
    /// Placeholder users keep Player and Opponent non-null before Initialize. Initialize reuses
    /// this same player object.
    /// </summary>
    private static User player = User.CreateEmptyUser( "Empty player" );
    private static User opponent = User.CreateEmptyUser( "Empty opponent" );

    private static System.Collections.Generic.List<Building> buildingStash
        = new System.Collections.Generic.List<Building>();
    /// <summary>
    /// The last stash index handed out. AddToStash decrements it before use.
    /// </summary>
    private static int lowestStashIndex = -255;

    private static List<ReplayBattleDAO> replayList = new List<ReplayBattleDAO>();

    /// <summary>
    /// Maps pending de-/stashing requests to the old cell index.
    /// </summary>
    private static Dictionary<int, int> pendingStashBuildings =
        new Dictionary<int, int>();
    #endregion
}
