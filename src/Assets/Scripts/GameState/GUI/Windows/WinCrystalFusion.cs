/*
 * Crystal fusion window. setFuseCrystals receives two crystals, sets the energy cost and previews
 * a crystal one level higher of the first crystal's colour. The fuse button checks energy, starts
 * the slot animation and sends a combine command after half a second. The static
 * CombineResponseCallback, registered in create with the window as its parameter, handles the
 * reply. On success it removes both source crystals, adds the fused one to the player and to the
 * Crystal Reactor inventory, and refreshes the decks and resources. fuseCrystal1, fuseCrystal2 and
 * fuseCost carry state from selection through request to response.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinCrystalFusion : MonoBehaviour
{
    //text
    public tk2dTextMesh tabText;
    public tk2dTextMesh subtitleText;
    public tk2dTextMesh descriptText;
    public tk2dTextMesh energyCostText;
    public tk2dTextMesh actionText;
    public tk2dTextMesh whatisitGoodFor;
    public tk2dTextMesh coreCostText;
    public CrystalSlotCard draggedCrystal;
    public CrystalSlotCard previewCard;
    public CrystalFusionSlotDuplet SlotDuplet;

    public tk2dUIItem FuseButton;
    public tk2dUIItem FuseAllButton;
    public tk2dUIItem CloseButton;

    private Vector3 TweenStartPos;
    private Vector3 TweenEndPos;
    private Building building;
    private Crystal fuseCrystal1 = null;
    private Crystal fuseCrystal2 = null;
    private int fuseCost;

    public static WinCrystalFusion ActiveInstance { get; private set; }

    public void testFusionable(CrystalSlotCard crystalSlotCard) { 
    }

    /// <summary>
    /// Starts 5 units below its resting position and slides up to it over 0.25 s; both positions
    /// are captured in Awake.
    /// </summary>
    public void show()
    {
        gameObject.SetActive(true);
        
        gameObject.transform.localPosition = TweenStartPos;
        HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localPosition", TweenEndPos));
        
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void Setup()
    {
        transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        transform.localPosition = Vector3.zero;
	// Switches the slot duplet into fusion mode; create does not call Setup itself.
	SlotDuplet.SetFusionMode();
    }

    public void remove()
    {
        destroy();
    }

    public void destroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public static WinCrystalFusion create()
    {
        UnityEngine.Debug.Log("NEW WinCrystalFusion created!");
        WinCrystalFusion win = (WinCrystalFusion)Object.Instantiate(PrefabLibrary.ActiveInstance.WinCrystalFusion);
        // The window is passed as the callback parameter so the static handler can reach this
        // instance's chosen crystals.
        CommandProcessor.RegisterCallback(typeof(ClientCmdCrystalCombineResp), CombineResponseCallback, win);
        return win;
    }

    /// <summary>
    /// The fuse button and the two description texts swap visibility: enabling fusing shows the
    /// button and hides the texts.
    /// </summary>
    public void setFusingEnabled(bool value)
    {
        descriptText.gameObject.SetActive(!value);
        whatisitGoodFor.gameObject.SetActive(!value);
        FuseButton.gameObject.SetActive(value);
        testFuseAll();
    }

    private void testFuseAll()
    {
        
    }

    public void setFuseCrystals(Crystal c1, Crystal c2)
    {
        fuseCrystal1 = c1;
        fuseCrystal2 = c2;
        // The cost comes from the first crystal's template. The preview shows the next level and
        // the template colour as an int.
        fuseCost = Crystal.CalculateFusionCosts(c1.Template);
        energyCostText.text = fuseCost.ToString();

        previewCard.SetupSimplePreview(c1.Template.Level + 1, (int)c1.Template.Color);
    }

    private void FuseCrystals()
    {
	
        // Nothing happens unless both crystals are set. If energy is short, this method is
        // registered as the missing-resource window's confirm callback and returns, so it can run
        // again after confirmation.
        if (fuseCrystal1 != null && fuseCrystal2 != null)
        {
	
            if(!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Energy, fuseCost))
            {
                WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback=FuseCrystals;
                return;
            }
	
	
            HourGlass.ActiveInstance.Activate(true);
            CrystalFusionSlotDuplet.ActiveInstance.StartFuse();
            // The 0.5 s delay lets StartFuse begin before the request is queued.
            Invoke("doFuseCrystals",0.5f);
        }
    }

    private void doFuseCrystals()
    {
        UnityEngine.Debug.Log("*< crystal fusion request: Level " + fuseCrystal1.Template.Level + " " + fuseCrystal1.Template.Color + " (" + fuseCrystal1.StackDAO.amount + ")");
        // The command is built from the first crystal's stack crystal_ref only.
        ServerCmdCrystalCombine cmd = new ServerCmdCrystalCombine(fuseCrystal1.StackDAO.crystal_ref);
        ServerQueue.PushToServer(cmd);
    }

    public void Hide()
    {
        BuildingContext.closeWindow();
        
    }

    void Awake()
    {
        ActiveInstance = this;
        // UI texts come from StringDB by id. The description lookup dereferences the player's
        // first Crystal Reactor, so one must exist when the window is instantiated.
        descriptText.text=StringDB.Get(141);
        subtitleText.text=StringDB.Get(139);
        tabText.text=StringDB.Get(116);
        whatisitGoodFor.text = GameState.FindFirstPlayerBuildingOfType(BuildingTypes.CrystalReactor).Template.Description;
        // The prefab's resting local position is the tween end; the start lies 5 units lower on y.
        TweenEndPos=gameObject.transform.localPosition;
        TweenStartPos=new Vector3(TweenEndPos.x,TweenEndPos.y-5,TweenEndPos.z);
	
    }

    void OnEnable()
    {
        setFusingEnabled(false);
        FuseButton.OnClick += FuseCrystals;
        CloseButton.OnClick += Hide;
    }

    void OnDisable()
    {
        FuseButton.OnClick -= FuseCrystals;
        CloseButton.OnClick -= Hide;
    }

    /// <summary>
    /// Removes only the close handler; the next OnEnable adds it back.
    /// </summary>
    public void DisableClose(){
        CloseButton.OnClick -= Hide;
    }

    private static void CombineResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        // The fuse animation is stopped whatever the error code. Codes other than 0 and 1 do
        // nothing further.
        CrystalFusionSlotDuplet.ActiveInstance.StopFuse();
        ClientCmdCrystalCombineResp cmd = (ClientCmdCrystalCombineResp)command;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            WinCrystalFusion win = (WinCrystalFusion)parameter;
            Building b = GameState.Player.GetFirstBuildingByTypeID(BuildingTypes.CrystalReactor);
            BuildingCrystalInventory inventory = GameState.FetchPlayerBuildingCrystalInventory(b.ID);
            // destroy origional stones
            GameState.RemovePlayerCrystal(win.fuseCrystal1);
            GameState.RemovePlayerCrystal(win.fuseCrystal2);
            win.SlotDuplet.DeleteCards();
            win.setFusingEnabled(false);

            Crystal fusedCrystal = Crystal.Create(TemplateDB.GetCrystalTemplateByID(cmd.crystalStack.crystal_ref));
            fusedCrystal.SetData(cmd.crystalStack);
            GameState.Player.Crystals.Add(fusedCrystal);
            UnityEngine.Debug.Log("*> crystal fusion returned: Level " + fusedCrystal.Template.Level + " " + fusedCrystal.Template.Color);
            CrystalFusionSlotDuplet.ActiveInstance.RevealResult(fusedCrystal);
            // The reactor inventory is grown before a slot index is looked up, and the crystal is
            // included only after it has a slot index.
            inventory.GrowHeigthForOne(fusedCrystal);
            fusedCrystal.Item.SlotIndex = inventory.FindFirstStackableIndex(fusedCrystal.Template);
            inventory.Include(fusedCrystal);

            WinCrystalInventory.ActiveInstance.updateDecks();

            GameState.UpdatePlayerBuildings(cmd.buildings);
            PlayerStats.ActiveInstance.UpdateResources();
        }
        else if (cmd.ErrorCode == 1)
        {
            // Error code 1 turns off the hourglass and shows a StringDB message; the chosen
            // crystals stay as they are.
            HourGlass.ActiveInstance.Activate(false);
            Message.show(StringDB.Get(347), Message.AlertColor);
        }
    }
}
