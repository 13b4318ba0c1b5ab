/*
 * Small panel for one unit that shows its name and level and offers trash and repair buttons.
 * Setup stores the unit and activates the panel. The trash button sends a destroy request; on
 * success its callback removes the unit from its building's inventory and from game state, then
 * fades the panel out. Button handlers are attached in OnEnable and removed in OnDisable.
 */
using UnityEngine;

[RequireComponent(typeof(CompoundTk2dFader))]
public partial class UnitGarage : MonoBehaviour
{
    //buttons
    public tk2dUIItem TrashButton;
    public tk2dUIItem RepairButton;
    public tk2dUIItem BgMuter;

    public tk2dTextMesh NameText;
    public tk2dTextMesh LevelText;

    [Header("Loca")]
    public tk2dTextMesh BtnTrashText;
    public tk2dTextMesh BtnRepairText;

    #region private variables

    private Unit unit;

    #endregion


    void Start()
    {
        BtnTrashText.text = StringDB.Get(114).ToUpper();
        BtnRepairText.text = StringDB.Get(115).ToUpper();
    }

    public void Setup(Unit u)
    {
        unit = u;
        NameText.text = unit.Template.Name;
        LevelText.text = unit.Template.Level.ToString();
        gameObject.SetActive(true);
    }




    private void askTrashUnit()
    {
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitDestroyResp), UnitDestroyCallback, null);
        ServerCmdUnitDestroy cmd = new ServerCmdUnitDestroy(unit.DAO.id);
        ServerQueue.PushToServer(cmd);        
    }

    /// <summary>
    /// Registered with a null parameter, so it works from the unit field. Clearing unit on success
    /// makes closeWin skip reopening the unit context; after a failure unit stays set, so the
    /// context is reopened.
    /// </summary>
    private void UnitDestroyCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitDestroyResp), UnitDestroyCallback);
        ClientCmdUnitDestroyResp cmd = (ClientCmdUnitDestroyResp)command;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            Debug.Log("YEAH!");
            Message.show("Unit successfully destroyed", Message.DefaultColor);

            BuildingUnitInventory inv = GameState.FetchPlayerBuildingUnitInventory(unit.DAO.building_ref);
            inv.Exclude(unit);

            GameState.DestroyPlayerUnit(unit);

            WinHangar.ActiveInstance.updateDecks();            
            unit = null;
        }
        else
        {
            Debug.LogError("ERROR");
            Message.show("ERROR: trashing of unit failed", Message.AlertColor);
        }
        HourGlass.ActiveInstance.Activate(false);        
        closeWin();
    }

    /// <summary>
    /// Reopens the hangar's unit context only while a unit is still set, which means the panel
    /// closed without a successful destruction.
    /// </summary>
    private void closeWin()
    {
        GetComponent<CompoundTk2dFader>().FadeOut();
        if (unit != null)
        {
            WinHangar.ActiveInstance.ReactivateUnitContext();
        }
    }
    
    private void OnEnable()
    {
        TrashButton.OnClick += askTrashUnit;
        RepairButton.OnClick += RepairUnit;
        BgMuter.OnClick += closeWin;
    }

    private void OnDisable()
    {
        TrashButton.OnClick -= askTrashUnit;
        RepairButton.OnClick -= RepairUnit;
        BgMuter.OnClick -= closeWin;
    }
}
