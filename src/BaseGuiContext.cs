using UnityEngine;

/// <summary>
/// Selects the building of the home base the player taps outside build mode and opens its
/// context menu. Remembers the building last selected.
/// </summary>
public class BaseGuiContext : InputHandlerBase
{
    private Vector3 downPosition;

    public static BaseGuiContext ActiveInstance { get; private set; }

    public Building LastSelection { get; private set; }

    public void ClearLastSelection()
    {
        LastSelection = null;
    }

    public override bool Handle(InputState inputState)
    {
        if (inputState.ButtonDown(InputState.ButtonClick))
        {
            downPosition = inputState.PointerPosition;
            Picker.PickGuiObject(downPosition);
            return false;
        }
        if (!inputState.ButtonUp(InputState.ButtonClick) || BaseConstruction.ActiveInstance.enabled || !GuiMain.ActiveInstance.HomeMode
            || Vector3.Distance(downPosition, inputState.PointerPosition) >= Screen.width / 50f)
        {
            return false;
        }
        Picker.PickGuiObject(inputState.PointerPosition);
        BaseLayout layout = BaseConstruction.ActiveInstance.HomeBaseLayout;
        Vector3 hit;
        if (Picker.DownOnHud || !Picker.CalculateHitPosition(inputState.PointerPosition, layout.transform.position, out hit, false))
        {
            return false;
        }
        int x, z;
        BaseLayout.PositionToCoordinates(layout.GetLocal(hit), out x, out z);
        Building building = BaseLayout.AreValidBuildingCoordinates(x, z) ? layout.GetAt(BaseLayout.CoordinatesToIndex(x, z)) : null;
        if (building == null)
        {
            return false;
        }
        LastSelection = building;
        GuiMain.ActiveInstance.ShowBuildingContext(building);
        return true;
    }

    void Awake()
    {
        ActiveInstance = this;
    }

    void OnEnable()
    {
        InputManager.Register(this, InputLaneID.InteractionPlayerInput);
    }

    void OnDisable()
    {
        InputManager.Deregister(this, InputLaneID.InteractionPlayerInput);
    }
}
