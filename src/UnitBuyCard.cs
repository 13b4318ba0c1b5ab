/*
 * A shop card for buying one unit template. Setup fills the texts and mounts a spinning HUD copy
 * of the model. If the energy cost exceeds the reactor's buffed capacity, it greys the card out.
 * Otherwise it picks the first nonzero cost among banana, oxygen, iron and jewels as the resource
 * to show and check. The build button opens this card's confirmer and closes those of every other
 * enabled card through a static list. Confirming checks the hangar, general uniqueness, a free
 * slot and affordability, then sends a buy command. The response callback updates game state, adds
 * the unit to the hangar inventory and plays a fly-to-hangar animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UnitBuyCard : MonoBehaviour
{
    #region inspector
    public Transform            modelHolder;
    public tk2dUIItem           Buildbutton;
    public tk2dUIItem           Infobutton;
    public tk2dTextMesh         NameText;
    public tk2dTextMesh         NoavailText;
    public tk2dTextMesh         res1AmountText;
    public tk2dTextMesh         energyCostText;
    public tk2dTextMesh         InfoHeader;
    public tk2dTextMesh         InfoDescription;
    public tk2dTextMesh         CancelLabel;
    public tk2dTextMesh         OkLabel;
    public MultiResourceIcon    resource1Icon;
    public tk2dSlicedSprite     CardBg;
    public GameObject           Confirmer;
    public tk2dUIItem           BuildConfirmbutton;
    public tk2dUIItem           BuildCancelbutton;
    public Color                inactiveColor;
    public Color                inactiveTextColor;
    public Material             GhostMaterial;
    #endregion inspector

    #region private
    private UnitTemplate        unitT;
    private int                 currentUnitJewelCost;
    private Currencies          resourceType;
    private int                 resourceAmount;
    /// <summary>
    /// Cleared in Setup when the energy cost can never be met; showConfirm then hides the confirm
    /// and cancel buttons.
    /// </summary>
    private bool                allowBuy = true;
    #endregion private

    #region static
    /// <summary>
    /// Holds every enabled card, kept by OnEnable and OnDisable, so opening one confirmer can close
    /// all the others.
    /// </summary>
    private static List<UnitBuyCard> allUnitCards = new List<UnitBuyCard>();
    #endregion static

    #region methods
    public void Setup( UnitTemplate t, GameObject graphics )
    {
        unitT = t;
        NameText.text = t.Name;

        // Lays out slots as a grid: 3 slots give 3×1, 6 give 3×2, and 5 give 2×2 because of
        // integer division.
        int rows = 1;
        int columns = t.Slots;
        if( t.Slots > 3 )
        {
            columns /= 2;
            rows = 2;
        }
        string header = t.Name + ": [X]×[Y] " + StringDB.Get( 90 );
        InfoHeader.text = header.Replace( "[X]", columns.ToString() ).Replace( "[Y]", rows.ToString() );
        InfoDescription.text = t.Description;
        OkLabel.text = StringDB.Get( 92 ).ToUpper();
        CancelLabel.text = StringDB.Get( 240 ).ToUpper();

        graphics.transform.parent = modelHolder;
        graphics.transform.localPosition = Vector3.zero;
        graphics.transform.localScale = Vector3.one;
        graphics.transform.localEulerAngles = new Vector3( 0f, UnityEngine.Random.Range( 0f, 360f ), 0f );
        graphics.AddComponent<BaseAnimator>();
        graphics.GetComponent<BaseAnimator>().Rotate = true;
        graphics.GetComponent<BaseAnimator>().ObjYRotationPerSecond = 10f;
        graphics.GetComponent<BaseAnimator>().enabled = true;
        LayerID.SetLayerForHierarchy( graphics, LayerID.Hud );

        // Single-slot models get a 1.5× larger holder. That scale is also applied to the particle
        // effects further down.
        if( t.Slots < 2 )
        {
            float enlarged = modelHolder.transform.localScale.x * 1.5f;
            modelHolder.transform.localScale = new Vector3( enlarged, enlarged, enlarged );
        }

        BoxCollider[] colliders = graphics.GetComponents<BoxCollider>();
        foreach( BoxCollider c in colliders )
        {
            c.enabled = false;
        }

        // Particles are collected once because both outcomes use them: disabled when unavailable,
        // scaled otherwise.
        ParticleSystem[] particles = graphics.transform.GetComponentsInChildren<ParticleSystem>( true );

        UnitConditionVisuals uv = graphics.GetComponent<UnitConditionVisuals>();
        if( uv != null )
        {
            uv.UpdateCondition( 1f );
            uv.switchOnTrails( false );
        }

        TrailLocal[] trails = graphics.GetComponentsInChildren<TrailLocal>( true );
        foreach( TrailLocal trail in trails )
        {
            trail.gameObject.SetActive( false );
        }

        // Capacity plus its crystal buff, e.g. capacity 1000 with buff 0.2 gives 1200, so a unit
        // costing 1500 energy is shown as unavailable.
        float maxEnergy = GameState.Player.MainReactor.Template.Capacity + GameState.Player.MainReactor.Template.Capacity * GameState.Player.MainReactor.GetCrystalBuffValue( Properties.ResourceCapacity );
        if( unitT.CostEnergy > maxEnergy )
        {
            NoavailText.text = StringDB.Get( 226 ).Replace( "[AMOUNT]", unitT.CostEnergy.ToString() );
            resource1Icon.gameObject.SetActive( false );
            energyCostText.gameObject.SetActive( false );
            CardBg.color = inactiveColor;
            NameText.color = inactiveTextColor;

            MeshRenderer[] renderers = graphics.GetComponentsInChildren<MeshRenderer>( true );
            foreach( MeshRenderer mr in renderers )
            {
                mr.material = GhostMaterial;
            }
            foreach( ParticleSystem p in particles )
            {
                p.gameObject.SetActive( false );
            }

            // Returning here skips the resource setup, so resourceType and resourceAmount keep
            // their current values.
            allowBuy = false;
            return;
        }

        allowBuy = true;
        NoavailText.gameObject.SetActive( false );

        foreach( ParticleSystem p in particles )
        {
            p.startSize = p.startSize * modelHolder.transform.localScale.x;
            p.startSpeed = p.startSpeed * modelHolder.transform.localScale.x;
        }

        // Only the first nonzero cost in this order is shown and later checked in canAfford. If
        // all four are zero, the resource fields stay unchanged.
        if( t.CostBanana > 0 )
        {
            resource1Icon.setUp( Currencies.Banana, t.CostBanana );
            resourceAmount = t.CostBanana;
            resourceType = Currencies.Banana;
        }
        else if( t.CostOxygen > 0 )
        {
            resource1Icon.setUp( Currencies.Oxygen, t.CostOxygen );
            resourceAmount = t.CostOxygen;
            resourceType = Currencies.Oxygen;
        }
        else if( t.CostIron > 0 )
        {
            resource1Icon.setUp( Currencies.Iron, t.CostIron );
            resourceAmount = t.CostIron;
            resourceType = Currencies.Iron;
        }
        else if( t.CostJewels > 0 )
        {
            resource1Icon.setUp( Currencies.Premium, t.CostJewels );
            resourceAmount = t.CostJewels;
            resourceType = Currencies.Premium;
        }

        energyCostText.text = t.CostEnergy.ToString();
    }

    private void showConfirm()
    {
        foreach( UnitBuyCard card in allUnitCards )
        {
            card.hideConfirm();
        }

        Confirmer.SetActive( true );
        BuildConfirmbutton.gameObject.SetActive( allowBuy );
        BuildCancelbutton.gameObject.SetActive( allowBuy );
    }

    private void hideConfirm()
    {
        Confirmer.SetActive( false );
    }

    void OnEnable()
    {
        Buildbutton.OnClick += showConfirm;
        BuildConfirmbutton.OnClick += constructUnit;
        BuildCancelbutton.OnClick += hideConfirm;
        // Starting each enabled card with its confirmer closed keeps at most one open across the
        // shared list.
        allUnitCards.Add( this );
        hideConfirm();
        Infobutton.OnClick += showUnitInfo;
    }

    private void showUnitInfo()
    {
        UnitInfo.create( unitT );
        Soundman.PlayGuiBloop();
    }

    void OnDisable()
    {
        Buildbutton.OnClick -= showConfirm;
        BuildConfirmbutton.OnClick -= constructUnit;
        BuildCancelbutton.OnClick -= hideConfirm;
        allUnitCards.Remove( this );
        Infobutton.OnClick -= showUnitInfo;
    }

    private bool canAfford()
    {
        // On either shortfall, constructUnit is handed to the missing-resource window as its
        // confirm callback. Energy is checked only after the main resource passes.
        if( !WinResourceMissingNew.ActiveInstance.checkResource( resourceType, resourceAmount, false ) )
        {
            WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = constructUnit;
            return false;
        }

        if( !WinResourceMissingNew.ActiveInstance.checkResource( Currencies.Energy, unitT.CostEnergy, false ) )
        {
            WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = constructUnit;
            return false;
        }

        return true;
    }

    private void sayNoSpaceInHangar()
    {
        OnscreenMessages.ActiveInstance.Enqueue( StringDB.Get( 132 ), OnscreenMessages.ActiveInstance.alertColor, false );
    }

    private void constructUnit()
    {
        Building hangar = GameState.Player.GetFirstBuildingByTypeID( BuildingTypes.Hangar );
        if( hangar == null )
        {
            Debug.LogWarning( "no hangar found!!" );
            Message.show( "Error: No hangar found!", Message.AlertColor );
            return;
        }

        // A result of -1 means the hangar has no free slot, but that is reported only after the
        // general check below.
        int slotIndex = GameState.FindFirstUnoccupiedPlayerInventoryUnitSlotIndexFor( unitT, hangar.DAO.id );

        // A general cannot be bought while the player already owns a unit of its type.
        if( UnitTypes.IsGeneral( unitT.TypeID ) )
        {
            Unit existing = GameState.Player.FindFirstUnitOfType( unitT.TypeID );
            if( existing != null )
            {
                Message.show( StringDB.Get( 367 ).Replace( "[GENERALNAME]", unitT.Name ), Message.AlertColor );
                return;
            }
        }

        if( slotIndex == -1 )
        {
            sayNoSpaceInHangar();
            return;
        }

        if( canAfford() )
        {
            Soundman.PlayBuildingPick( false );
            hideConfirm();
            // Caches the jewel cost here because the response handler subtracts it from powerCore
            // later.
            currentUnitJewelCost = unitT.CostJewels;
            HourGlass.ActiveInstance.Activate( true );
            // Registers the callback before pushing the command so the response has a handler.
            CommandProcessor.RegisterCallback( typeof( ClientCmdUnitBuyResp ), BuyResponseCallback, this );
            ServerQueue.PushToServer( new ServerCmdUnitBuy( unitT.TemplateID, hangar.DAO.id, slotIndex ) );
        }
    }

    private void BuyResponseCallback( BaseClientCmd command, UnityEngine.Object parameter )
    {
        HourGlass.ActiveInstance.Activate( false );
        // Deregisters first so each request is handled by one response only.
        CommandProcessor.DeregisterCallback( typeof( ClientCmdUnitBuyResp ), BuyResponseCallback );

        ClientCmdUnitBuyResp resp = (ClientCmdUnitBuyResp)command;
        // Any error code of zero or above is a failure; -1 means success.
        if( resp.ErrorCode > -1 )
        {
            OnscreenMessages.ActiveInstance.Enqueue( "ERROR: " + resp.ErrorCode, OnscreenMessages.ActiveInstance.alertColor, false );
            return;
        }

        // The flight animation uses this card's template and runs before the game state is
        // updated.
        FlyToHangar();

        Unit unit = GameState.CreatePlayerUnit( TemplateDB.GetUnitTemplateByID( resp.unit.unit_ref ) );
        unit.SetData( resp.unit );
        GameState.UpdatePlayerBuildings( resp.buildings );
        GameState.Player.DAO.powerCore -= currentUnitJewelCost;
        GameState.EvaluatePlayerLoot( resp.crystalLoot );
        PlayerStats.ActiveInstance.UpdateResources();

        int buildingID = unit.DAO.building_ref;
        BuildingUnitInventory inventory = GameState.FetchPlayerBuildingUnitInventory( buildingID );
        if( inventory == null )
        {
            Debug.LogWarning( "Failed to fetch unit inventory of building ID " + buildingID + "! Ignoring. (Sam K.)" );
            return;
        }

        // The slot index comes from the server's unit data. If it does not fit, the unit is logged
        // and left out of the inventory.
        bool canBeSet = inventory.CanBeSetAt( unit, unit.Item.SlotIndex );
        if( !canBeSet )
        {
            Debug.LogWarning( "The unit " + unit.GetInstanceName() + " cannot be set at the slot index " + unit.Item.SlotIndex + " in the inventory of building ID " + buildingID + "! Ignoring. (Sam K.)" );
            return;
        }

        OnscreenMessages.ActiveInstance.Enqueue( StringDB.Get( 293 ).Replace( "[NAME]", unit.Template.Name ), OnscreenMessages.ActiveInstance.greenColor, false );
        inventory.Include( unit );

        if( UnitTypes.IsGeneral( unit.Template.TypeID ) )
        {
            // After a general is bought, the construct window rebuilds its cards.
            WinConstructUnit.ActiveInstance.createCards();
        }

        Tutorial.ActiveInstance.OnUnitConstructedDone();
    }

    private void FlyToHangar()
    {
        Building hangar = GameState.FindFirstPlayerBuildingOfType( BuildingTypes.Hangar );
        // No animation is played when there is no hangar or it has no view.
        if( hangar == null || hangar.View == null ) { return; }

        GameObject flyer = (GameObject)Instantiate( PrefabDB.GetUnitPrefab( unitT.TypeID, unitT.Level ) );
        flyer.transform.parent = HomeBase.PlayerHomeBase.transform;
        float flightTime = 2f;

        TrailLocal[] trails = flyer.GetComponentsInChildren<TrailLocal>( true );
        foreach( TrailLocal trail in trails )
        {
            trail.gameObject.SetActive( true );
        }

        UnitLauncher.LaunchUnit( flyer, hangar.View.transform.localPosition, flightTime, UnityEngine.Random.Range( -120f, 120f ), 20f, false );
        // The flyer is destroyed after the same 2 seconds passed as the flight time, so it
        // disappears when the flight ends.
        Destroy( flyer, flightTime );
    }
    #endregion methods
}
