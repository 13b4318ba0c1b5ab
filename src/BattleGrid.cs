/*
 * Places the battle grid over the current base and lets the player pick where the attack starts.
 * Show moves the single instance under the current home base and reveals the grid. Outside
 * replays, Show also reveals the attack position and marker and registers for default-lane input;
 * Hide reverses all of this. Handle turns a short click off the HUD into a hit on the grid plane,
 * converts it to the opponent layout's local space, and snaps the attack position to the closest
 * valid spot. Attacker unit views can be parented to the grid so they follow its transform.
 */
using UnityEngine;

public class BattleGrid : InputHandlerBase
{
  public GameObject Grid;
  public GameObject AttackPosition;
  public GameObject AttackMarker;
  public tk2dTextMesh markerTitle;
  public tk2dTextMesh markerSubtitle;
  private Vector3 lastMousePosition = Vector3.zero;

  public static BattleGrid ActiveInstance { get; private set; }

  public override bool Handle(InputState inputState)
  {
    if (inputState.ButtonUp(InputState.ButtonClick))
    {
      Picker.PickGuiObject(inputState.PointerPosition);
      // A click counts only if the pointer moved less than a fiftieth of the screen width since
      // the press, for example under 20.48 pixels on a 1024-wide screen, so drags leave the
      // position alone. A zero lastMousePosition lets a click through before any press has been
      // recorded.
      if (!Picker.DownOnHud && (Vector3.Distance(this.lastMousePosition, Input.mousePosition) < Screen.width / 50f || this.lastMousePosition == Vector3.zero))
      {
        Vector3 position = BattleGrid.ActiveInstance.transform.position;
        Vector3 hit;
        if (Picker.CalculateHitPosition(inputState.PointerPosition, position, out hit, false))
        {
          BaseLayout baseLayout = BattleManager.Opponent.BaseLayout;
          Vector3 local = baseLayout.GetLocal(hit);
          Vector3 localPosition = Vector3.zero;
          // The attack position changes only when the layout reports a closest valid spot.
          if (baseLayout.FindClosestAttackPosition(local, ref localPosition))
            BattleGrid.SetAttackPosition(localPosition);
        }
      }
    }
    else if (inputState.ButtonDown(InputState.ButtonClick))
      this.lastMousePosition = Input.mousePosition;
    return false;
  }

  public static void Show()
  {
    HomeBase currentHomeBase = BasesManager.CurrentHomeBase;
    if (currentHomeBase == null)
    {
      Debug.LogWarning("BasesManager.ActiveInstance.currentHomeBase was null!");
    }
    else
    {
      BattleGrid activeInstance = BattleGrid.ActiveInstance;
      Transform transform = activeInstance.transform;
      transform.parent = currentHomeBase.transform;
      transform.localPosition = Vector3.zero;
      transform.localEulerAngles = Vector3.zero;
      activeInstance.Grid.SetActive(true);
      // In replay mode only the grid is shown: no attack position or marker, and no input
      // registration.
      if (BattleUi.ActiveInstance.InReplay)
        return;
      activeInstance.AttackPosition.SetActive(true);
      // The marker is reparented under the world GUI parent rather than the grid, so it does not
      // follow the grid's transform.
      activeInstance.AttackMarker.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiWorld;
      activeInstance.AttackMarker.SetActive(true);
      InputManager.Register(activeInstance, InputLaneID.Default);
    }
  }

  public static void Hide()
  {
    BattleGrid activeInstance = BattleGrid.ActiveInstance;
    activeInstance.Grid.SetActive(false);
    activeInstance.AttackPosition.SetActive(false);
    activeInstance.AttackMarker.SetActive(false);
    // Hide deregisters regardless of whether Show registered.
    InputManager.Deregister(activeInstance, InputLaneID.Default);
  }

  public static void SetAttackPosition(Vector3 localPosition)
  {
    BattleGrid.ActiveInstance.AttackPosition.transform.localPosition = localPosition;
  }

  public static Vector3 GetAttackPosition()
  {
    return BattleGrid.ActiveInstance.AttackPosition.transform.localPosition;
  }

  public static void HidePosition()
  {
    BattleGrid activeInstance = BattleGrid.ActiveInstance;
    activeInstance.AttackPosition.SetActive(false);
    activeInstance.AttackMarker.SetActive(false);
  }

  public static void IncludeAttacker(Unit unit)
  {
    unit.View.transform.parent = BattleGrid.ActiveInstance.transform;
  }

  public static void ExcludeAttacker(Unit unit)
  {
    unit.View.transform.parent = null;
  }

  private void Awake()
  {
    BattleGrid.ActiveInstance = this;
    this.markerTitle.text = StringDB.Get(297);
    this.markerSubtitle.text = StringDB.Get(298).ToUpper();
  }

  /// <summary>
  /// The avoidance forces are updated once per frame while this object is active.
  /// </summary>
  private void Update()
  {
    AvoidanceAI.UpdateForces();
  }
}
