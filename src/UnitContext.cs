/*
 * Shows the detail panel for one owned unit in the hangar: its name, level, description and stats,
 * with buttons to open the level-up and crystal windows, to repair this unit or every damaged
 * unit, and to trash it. Setup must run first, since every handler reads Selection; Setup also
 * decides whether level-up and repair are usable and stores that in flags the click handlers
 * check. The repair and trash buttons toggle small popups. Their confirm buttons show the
 * hourglass, register a one-shot static callback that receives this panel as its parameter, and
 * send a server command. The callbacks apply the server reply to game state and refresh the hangar
 * decks; after destruction they also clear Selection and close the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public sealed class UnitContext : MonoBehaviour
{
    public tk2dUIItem LevelupButton;
    public tk2dUIItem CrystalButton;
    public tk2dUIItem Repairbutton;
    public tk2dUIItem Trashbutton;
    public tk2dUIItem BgMuter;
    public tk2dUIItem CloseButton;

    public LevelAndNameCombo LevelNameCombo;
    public tk2dTextMesh descText;
    public tk2dTextMesh subtitleText;
    public Transform statComboPosition;

  
    [Header("Loca")]
    public tk2dTextMesh BtnLevelupText;
    public tk2dTextMesh BtnCrystalText;
    public tk2dTextMesh BtnTrashText;
    public tk2dTextMesh BtnRepairText;
    
    [Header("RepairPopup")]
    public GameObject RepairPopup;
    public tk2dTextMesh RepairHeader;
    public tk2dTextMesh RepairCostText;
    public tk2dTextMesh RepairAllCostText;
    public tk2dTextMesh RepairAllLabel;
    public tk2dUIItem RepairConfirmButton;
    public tk2dUIItem RepairCancelButton;
    public tk2dUIItem RepairAllButton;


    [Header("TrashPopup")]
    public GameObject TrashPopup;
    public tk2dTextMesh TrashHeader;
    public tk2dTextMesh TrashDescription;
    public MultiResourceIcon trashresourceOne;
    public MultiResourceIcon trashresourceTwo;
    public tk2dUIItem TrashConfirmButton;
    public tk2dUIItem TrashCancelButton;
        

    /// <summary>
    /// Stat display built by SetupStats under statComboPosition, kept so it can be destroyed when
    /// another unit is shown.
    /// </summary>
    private StatCombo statCombo;


    #region public variables

    public Unit Selection { get; private set; }

    #endregion

    #region private methods

    /// <summary>
    /// Set by Setup when no next-level template exists; while it is true, showLevelupWin returns
    /// early, so clicks on the level-up button do nothing.
    /// </summary>
    private bool levelUpDisabled = false;
    /// <summary>
    /// Set by UpdateRepairButton when the hull is full; while it is true, showRepairPopup refuses
    /// to open the popup.
    /// </summary>
    private bool RepairDisabled = false;

    /// <summary>
    /// Cached by CalculateRepairAllCost when the repair popup opens and charged by repairAllUnits,
    /// so the premium check uses the total that was shown rather than a new sum.
    /// </summary>
    private int repairAllCost = 0;

    private void showRepairPopup()
    {
        // Any click on the repair button stops its low-hull pulse, including a click that closes
        // the popup or one refused because repair is disabled.
        Repairbutton.GetComponent<SpritePulser>().enabled = false;
        // Acts as a toggle: a second click on the repair button closes the open popup.
        if (RepairPopup.activeSelf)
        {
            hideRepairPopup();
        } 
        else
        {
            if (RepairDisabled)
            {
                return;
            }

            ColorButton btn = Repairbutton.GetComponent<ColorButton>();
            btn.setActive();

            RepairPopup.SetActive(true);
            // Both prices are computed each time the popup opens; the all-units calculation also
            // refreshes repairAllCost.
            RepairCostText.text = CalculateRepairCost().ToString();
            RepairAllCostText.text = CalculateRepairAllCost().ToString();
            RepairAllLabel.text = StringDB.Get(291);
        }
    }

    private void hideRepairPopup()
    {
        RepairPopup.SetActive(false);

        ColorButton btn = Repairbutton.GetComponent<ColorButton>();
        btn.setInactive();
        
    }

    private void showTrashPopup()
    {
        if (TrashPopup.activeSelf)
        {
            hideTrashPopup();
        }
        else
        {
            ColorButton btn = Trashbutton.GetComponent<ColorButton>();
            btn.setActive();


            TrashPopup.SetActive(true);


            // Both refund slots start hidden. Each currency with a positive cost fills the current
            // slot and then moves on to the second slot, so a unit that costs only oxygen shows it
            // in the first slot.
            trashresourceOne.gameObject.SetActive(false);
            trashresourceTwo.gameObject.SetActive(false);

            MultiResourceIcon currentResource = trashresourceOne;

            //Banana
            int banana = Selection.Template.CostBanana;
            if (banana > 0)
            {
                currentResource.gameObject.SetActive(true);
                // The refund is half the template cost, truncated toward zero: a cost of 75 shows
                // 37.
                currentResource.setUp(Currencies.Banana, (int)(banana * 0.5f));

                currentResource = trashresourceTwo;
            }

            //Oxygen
            int oxy = Selection.Template.CostOxygen;
            if (oxy > 0)
            {
                currentResource.gameObject.SetActive(true);
                currentResource.setUp(Currencies.Oxygen, (int)(oxy * 0.5f));

                currentResource = trashresourceTwo;
            }
            //Iron
            int iron = Selection.Template.CostIron;
            if (iron > 0)
            {
                currentResource.gameObject.SetActive(true);
                currentResource.setUp(Currencies.Iron, (int)(iron * 0.5f));
            }
        }        
    }

    private void hideTrashPopup()
    {
        TrashPopup.SetActive(false);
        
        ColorButton btn = Trashbutton.GetComponent<ColorButton>();
        btn.setInactive();
    }
    #endregion

    #region public methods

    /// <summary>
    /// Binds the panel to a unit and must run before any button handler, since all of them read
    /// Selection. Activating the object runs OnEnable when it was inactive, and that closes both
    /// popups.
    /// </summary>
    public void Setup(Unit selection)
    {
        Selection = selection;
        LevelNameCombo.Setup(Selection.Template.Level, Selection.Template.Name);
        descText.text = Selection.Template.Description;
        
        gameObject.SetActive(true);
        SetupStats();

        // When the unit is already at its top level, the lookup returns a template with the same
        // ID; that case disables level-up.
        UnitTemplate nextLevelTemplate = TemplateDB.GetNextLevelUnitTemplate(Selection.Template);
        if (nextLevelTemplate.TemplateID == Selection.Template.TemplateID)
        {
            Debug.LogWarning("No next level for unit " + UnitTemplate.GetInstanceName(Selection.Template) + " found!");
            levelUpDisabled = true;
            LevelupButton.GetComponent<ColorButton>().setEnabled(false);
        }
        else
        {
            levelUpDisabled = false;
            LevelupButton.GetComponent<ColorButton>().setEnabled(true);
        }

        UpdateRepairButton();
    }

    /// <summary>
    /// Repair is disabled only at exactly full hull integrity (1); below that it is enabled, and
    /// under half integrity the button pulses, so 0.4 pulses and 0.7 does not. The repair callbacks
    /// call this again so the button matches the new hull.
    /// </summary>
    public void UpdateRepairButton()
    {
        if (Selection.BattleState.HullIntegrity == 1)
        {
            RepairDisabled = true;
            Repairbutton.GetComponent<ColorButton>().setEnabled(false);
            Repairbutton.GetComponent<SpritePulser>().enabled = false;
        }
        else
        {
            RepairDisabled = false;
            Repairbutton.GetComponent<ColorButton>().setEnabled(true);

            bool lowHp = (Selection.BattleState.HullIntegrity < 0.5f);
            Repairbutton.GetComponent<SpritePulser>().enabled = lowHp;
        }
    }

    /// <summary>
    /// Price that doRepairUnit checks against energy: missing hull points times the per-point rate,
    /// truncated. With a template hull of 100, a current hull of 60 and a rate of 2.5, the 40
    /// missing points cost 100.
    /// </summary>
    private int CalculateRepairCost()
    {
        int hpMissing = Selection.Template.HullStrength - Selection.BattleState.HullStrength;

        int cost = (int)(GameConfiguration.UnitRepairCostPerHp * hpMissing);
        
        return cost;
    }

    /// <summary>
    /// Premium price for every damaged unit the player owns, using the core rate. Each unit's share
    /// is truncated before summing, so at a rate of 1.5 two units missing 3 points each cost 4 + 4
    /// = 8, not 9. Units at or above template hull add nothing. The total is also stored in
    /// repairAllCost.
    /// </summary>
    private int CalculateRepairAllCost()
    {
        int totalCost = 0;
    
        int hpMissing = 0;
        foreach (Unit u in GameState.Player.Units)
        {
            hpMissing = u.Template.HullStrength - u.BattleState.HullStrength;
            if (hpMissing > 0)
            {
                totalCost += (int)( GameConfiguration.UnitRepairCoreCostPerHp * hpMissing);
            }
        }


        repairAllCost = totalCost;
        
        return totalCost;
    }

    /// <summary>
    /// Destroys the stat display of the previously shown unit before building one for Selection, so
    /// only one display exists under statComboPosition.
    /// </summary>
    private void SetupStats()
    {
        if (statCombo != null)
        {
            Destroy(statCombo.gameObject);
        }

        statCombo = StatCombo.create(statComboPosition, null, Selection, 0);
    }

    #endregion

    #region button event handling
    private void showLevelupWin()
    {
        if (levelUpDisabled)
        {
            return;
        }
        WinHangar.ActiveInstance.ShowLevelupWin(Selection);
    }

    private void showCrystalWin()
    {
        WinHangar.ActiveInstance.ShowCrystalWin(Selection);
    }

    private void showTrashWin()
    {
    }

    /// <summary>
    /// Closes the popup before the energy check, so a refused check still leaves it closed. On
    /// success the hourglass stays up until RepairCallback turns it off. The callback is registered
    /// before the command is queued and receives this panel as its parameter.
    /// </summary>
    private void doRepairUnit()
    {
        hideRepairPopup();
        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Energy, CalculateRepairCost(), false))
        {            
            return;
        }
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitRepairResp), RepairCallback, this);
        ServerCmdUnitRepair cmd = new ServerCmdUnitRepair(Selection.DAO.id);
        ServerQueue.PushToServer(cmd);
    }

    /// <summary>
    /// Unlike single repair, the premium check runs before the popup closes, so a refusal leaves it
    /// open. It charges the cached repairAllCost and sends the IDs of the units picked by the same
    /// missing-hull test that built that cost.
    /// </summary>
    private void repairAllUnits()
    {
        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Premium, repairAllCost, false))
        {
            return;
        }

        hideRepairPopup();
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitRepairAllResp), RepairAllCallback, this);
        Collection<int> ids = new Collection<int>();
        int hpMissing = 0;
        foreach (Unit u in GameState.Player.Units)
        {
            hpMissing = u.Template.HullStrength - u.BattleState.HullStrength;
            if (hpMissing > 0)
            {
                ids.Add(u.DAO.id);
            }
        }

        ServerCmdUnitRepairAll cmd = new ServerCmdUnitRepairAll(ids);
        ServerQueue.PushToServer(cmd);
    }

    /// <summary>
    /// Sends the destroy request with no resource check; DestroyCallback does the local cleanup and
    /// closes the panel.
    /// </summary>
    private void doTrashUnit()
    {
        hideTrashPopup(); 
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitDestroyResp), DestroyCallback, this);
        ServerCmdUnitDestroy cmd = new ServerCmdUnitDestroy(Selection.DAO.id);
        ServerQueue.PushToServer(cmd);        
    }

    private void closeWin()
    {
        WinHangar.ActiveInstance.HideUnitContext();
    }

    private void onCloseButtonClicked()
    {
        closeWin();
    }
    #endregion


    #region unity callbacks
    /// <summary>
    /// Localized labels are filled once for the component's lifetime, not on each Setup.
    /// </summary>
    private void Awake()
    {
        BtnLevelupText.text = StringDB.Get(108).ToUpper();
        BtnCrystalText.text = StringDB.Get(109).ToUpper();
        BtnRepairText.text = StringDB.Get(115).ToUpper();
        BtnTrashText.text = StringDB.Get(114).ToUpper();

        subtitleText.text = StringDB.Get(138);
        TrashHeader.text = StringDB.Get(214);
        TrashDescription.text = StringDB.Get(215);
        RepairHeader.text = StringDB.Get(213);
    }

    /// <summary>
    /// Each time the panel becomes active, both popups close and their buttons reset. OnDisable
    /// removes every subscription made here, so enabling the panel again does not attach the
    /// handlers twice.
    /// </summary>
    private void OnEnable()
    {
        hideRepairPopup();
        hideTrashPopup();

        LevelupButton.OnClick += showLevelupWin;
        CrystalButton.OnClick += showCrystalWin;
        Trashbutton.OnClick += showTrashPopup;
        Repairbutton.OnClick += showRepairPopup;

        RepairConfirmButton.OnClick += doRepairUnit;
        RepairAllButton.OnClick += repairAllUnits;
        RepairCancelButton.OnClick += hideRepairPopup;

        BgMuter.OnClick += closeWin;
        CloseButton.OnClick += onCloseButtonClicked;

        TrashConfirmButton.OnClick += doTrashUnit;
        TrashCancelButton.OnClick += hideTrashPopup;
    }

    

    private void OnDisable()
    {
        LevelupButton.OnClick -= showLevelupWin;
        CrystalButton.OnClick -= showCrystalWin;
        Trashbutton.OnClick -= showTrashPopup;
        Repairbutton.OnClick -= showRepairPopup;

        RepairConfirmButton.OnClick -= doRepairUnit;
        RepairAllButton.OnClick -= repairAllUnits;
        RepairCancelButton.OnClick -= hideRepairPopup;

        BgMuter.OnClick -= closeWin;
        CloseButton.OnClick -= onCloseButtonClicked;

        TrashConfirmButton.OnClick -= doTrashUnit;
        TrashCancelButton.OnClick -= hideTrashPopup;
    }
   
    #endregion

    #region HTTP callbacks
    /// <summary>
    /// Static handler registered by doRepairUnit. It deregisters itself first, so it runs once per
    /// request. The parameter is the UnitContext that sent the request; it supplies the repaired
    /// unit, and its repair button is refreshed at the end.
    /// </summary>
    private static void RepairCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitRepairResp), RepairCallback);
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUnitRepairResp cmd = (ClientCmdUnitRepairResp)command;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            Message.show(StringDB.Get(234) , Message.GreenColor);
            Debug.Log("Unit successfully repaired");
            Unit unit = ((UnitContext)parameter).Selection;
            unit.SetData(cmd.unit);
            
            GameState.UpdatePlayerBuildings(cmd.buildings);
            
            WinHangar.ActiveInstance.updateDecks();
            WinHangar.ActiveInstance.reselectLastUnitcard();
            CarrierSlotDeck.ActiveInstance.UpdateDecks();
            UnitContext uc = (UnitContext)parameter;
            uc.UpdateRepairButton();
        }
        else
        {
            Message.show("ERROR: Unit repair failed", Message.AlertColor);

            Debug.LogError("ERROR: Unit repair failed");
        }
        
    }

    /// <summary>
    /// Deregisters itself the same way as RepairCallback. When the reply carries a credit, its
    /// power-core amount is subtracted from the player's local balance before the resource display
    /// refreshes. Each returned unit record is applied to the owned unit with the same ID, and
    /// records with unknown IDs are skipped. A failure is only logged; no message is shown.
    /// </summary>
    private static void RepairAllCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitRepairAllResp), RepairAllCallback);
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUnitRepairAllResp cmd = (ClientCmdUnitRepairAllResp)command;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            Message.show(StringDB.Get(292), Message.GreenColor);
            Debug.Log("Unit successfully repaired");

            if (cmd.credit != null)
            {
                GameState.Player.DAO.powerCore -= cmd.credit.powerCore;
            
                PlayerStats.ActiveInstance.UpdateResources();
            }


            foreach (UnitDAO udao in cmd.units)
            {
                Unit u = GameState.Player.FindUnit(udao.id);
                if (u != null)
                {
                    u.SetData(udao);
                }
            }
            
            

            WinHangar.ActiveInstance.updateDecks();
            CarrierSlotDeck.ActiveInstance.UpdateDecks();
            UnitContext uc = (UnitContext)parameter;
            uc.UpdateRepairButton();
        }
        else
        {
           

            Debug.LogError("ERROR: Unit ALL repair failed");
        }
    }

    /// <summary>
    /// Handles the reply to doTrashUnit. Whatever the error code, it clears Selection and closes
    /// the panel at the end.
    /// </summary>
    private static void DestroyCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitDestroyResp), DestroyCallback);
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUnitDestroyResp cmd = (ClientCmdUnitDestroyResp)command;
        UnitContext uc = (UnitContext)parameter;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            Message.show(StringDB.Get(269), Message.GreenColor);

            // handle destruct crystals... 
            Unit u = uc.Selection;
            List<Crystal> crystalsFound = new List<Crystal>(3);                
            // Collects the crystals slotted in this unit, found by its ID, so they can be moved
            // into the crystal reactor's inventory.
            GameState.FindSlottedPlayerUnitCrystals(u.DAO.id, crystalsFound);
            // fetch the unit inv. and release the unit
            BuildingUnitInventory unitInv = GameState.FetchPlayerBuildingUnitInventory(u.DAO.building_ref);
            unitInv.Exclude(u);
            
            
            // fetch the crystal inv. and add the crystal somewhere
            BuildingCrystalInventory crystalInv = GameState.FetchPlayerBuildingCrystalInventory((GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.CrystalReactor)).ID);
           
            foreach (Crystal crystal in crystalsFound)
            {                    
                // Applies the first returned stack whose crystal reference matches the crystal's
                // template ID; a crystal with no match keeps its current data.
                foreach (CrystalStackDAO csdao in cmd.crystalStacks)
                {
                    if (csdao.crystal_ref == crystal.Template.TemplateID)
                    {
                        crystal.SetData(csdao);
                      
                        break;
                    }
                }

                // The inventory is grown for one more crystal before the crystal gets the first
                // index where its template can stack and is added there.
                crystalInv.GrowHeigthForOne(crystal);
                crystal.Item.SlotIndex = crystalInv.FindFirstStackableIndex(crystal.Template);
                crystalInv.Include(crystal);
            }

             

            GameState.UpdatePlayerBuildings(cmd.buildings);

            PlayerStats.ActiveInstance.UpdateResources();
            // The unit is removed from game state only after it has left its building inventory
            // and its crystals have been moved; the decks are then redrawn.
            GameState.DestroyPlayerUnit(u);
            

            CarrierSlotDeck.ActiveInstance.UpdateDecks();
            WinHangar.ActiveInstance.updateDecks();
        }
        else
        {
            Message.show("ERROR: Unit destruction failed", Message.AlertColor);

            Debug.LogError("ERROR: Unit destruction failed");
        }
        uc.Selection = null;
        uc.closeWin();
    }

    #endregion
}
