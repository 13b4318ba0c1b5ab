using UnityEngine;

/// <summary>
/// Performs actions using inputs from the home base scene.
/// </summary>
public sealed class BaseConstruction : InputHandlerBase
{
	[SerializeField]
	private BaseLayout homeBaseLayout;
	
	private InputState inputState;
	
	private Building selection;
	
	private StateFunction activeStateUpdate = IdleUpdate;
	
	private static readonly System.Collections.Generic.Dictionary<int, Building> pendingConstructions = new System.Collections.Generic.Dictionary<int, Building>();
	private static readonly System.Collections.Generic.List<int> pendingUpgrades = new System.Collections.Generic.List<int>();
	
	private static readonly StateFunction[] stateUpdates = new StateFunction[]
	{
		IdleUpdate,
		PickUpdate,
		MoveUpdate,
		ReleaseUpdate,
	};

	public static BaseConstruction ActiveInstance { get; private set; }
	
	public BaseLayout HomeBaseLayout
	{
		get
		{
			return homeBaseLayout;
		}
	}
	
	public override bool Handle(InputState inputState)
	{
		if (!enabled)
		{
			return false;
		}
		
		this.inputState = inputState;
		
		if (inputState.ButtonDown(InputState.ButtonClick))
		{
			SwitchState(State.Pick);
		}
		else if (inputState.ButtonUp(InputState.ButtonClick))
		{
			SwitchState(State.Release);
		}
		
		return false;
	}
	
	
	public void Construct(BuildingTemplate buildingTemplate, int cellIndex)
	{
		Building building = GameState.CreatePlayerBuilding(buildingTemplate);
		HourGlass.ActiveInstance.Activate(true);

		Debug.Log("Requesting the construction of a building with template ID " + buildingTemplate.TemplateID + " at cell index " + cellIndex + ".");
		
		pendingConstructions.Add(cellIndex, building);
		ServerQueue.PushToServer(new ServerCmdBuildingBuy(buildingTemplate.TemplateID, cellIndex));
	}
	
	
	private void Awake()
	{
		ActiveInstance = this;
		
		// Ensure emptiness at entering system.
		pendingConstructions.Clear();
		pendingUpgrades.Clear();
		
		CommandProcessor.RegisterCallback(typeof(ClientCmdBuildingBuyResp), BuildingConstructCallback, null);
		CommandProcessor.RegisterCallback(typeof(ClientCmdBuildingUpgradeResp), BuildingUpgradeCallback, null);
	}
	
	
	private void Start()
	{
		enabled = false;
		
		GameState.SetPlayerBaseLayout(homeBaseLayout);
	}
	
	
	private void OnEnable()
	{
		InputManager.Register(this, InputLaneID.InteractionPlayerInput);
	}
	
	
	private void OnDisable()
	{
		InputManager.Deregister(this, InputLaneID.InteractionPlayerInput);
		SwitchState(State.Release);
	}
	
	
	private void Update()
	{
		activeStateUpdate(this);
	}
	
	
	private void SwitchState(State newState)
	{
		activeStateUpdate = stateUpdates[(int)newState];
		activeStateUpdate(this);
	}
	
	
	private static void IdleUpdate(BaseConstruction that)
	{
		
	}
	
	
	private static void PickUpdate(BaseConstruction that)
	{
		Vector3 pointerPosition = that.inputState.PointerPosition;
		
		GameObject pickedObject = Picker.PickObject(pointerPosition, LayerID.GetLayerMask(LayerID.Pickable));
		
		if (pickedObject != null)
		{
			BuildingView view = pickedObject.GetComponent<BuildingView>();
			
			if (view != null)
			{
				that.selection = view.Building;
			}
		}
		
		if (that.selection == null)
		{
			that.SwitchState(State.Idle);
		}
		else if (that.selection.Template.TypeID == BuildingTypes.MainReactor)
		{
			that.SwitchState(State.Release);
		}
		else
		{
			BuildingMover.ActiveInstance.Select(that.selection);
			that.SwitchState(State.Move);
		}
	}
	
	
	private static void MoveUpdate(BaseConstruction that)
	{
		Vector3 worldPosition;
		
		Vector3 planePosition = that.homeBaseLayout.transform.position;
		bool hit = Picker.CalculateHitPosition(that.inputState.PointerPosition, planePosition, out worldPosition, false);
		if (!hit)
		{
			Debug.Log("Building move raycast failed! Resting.");
			worldPosition = that.selection.View.transform.position;
		}
		
		// Find local position.
		Vector3 localPosition = worldPosition - planePosition;

		// Position the building and indicate whether it is a viable option.
		BuildingMover.ActiveInstance.MoveTo(localPosition);
	}
	
	
	private static void ReleaseUpdate(BaseConstruction that)
	{
		
		if (that.selection != null)
		{
			// Finish building moving operation.
			BuildingMover.ActiveInstance.Select(null);
		}
		
		that.selection = null;
		that.SwitchState(State.Idle);
	}
	
	private static void BuildingConstructCallback(BaseClientCmd command, Object parameter)
	{
		HourGlass.ActiveInstance.Activate(false);
		
		ClientCmdBuildingBuyResp buildingCommand = (ClientCmdBuildingBuyResp)command;
		
		BuildingDAO buildingData = buildingCommand.building;
		int cellIndex = buildingCommand.building.pos;
		
		Debug.Log("Server has accepted the construction of a building at cell index " + cellIndex + ".");
		
		Building building = pendingConstructions[cellIndex];
		building.SetData(buildingData);
		
		GameState.Player.StartGlobalBuffs(building);
		GameState.CreatePlayerBuildingUnitInventory(building);
		GameState.CreatePlayerBuildingCrystalInventory(building);
		GameState.UpdatePlayerBuildings(buildingCommand.buildings);
		
		ActiveInstance.homeBaseLayout.Include(building);
		
		pendingConstructions.Remove(cellIndex);
		
		BuildingTemplate template = building.Template;
		
		if (template.ProductionRate > 0 && template.Capacity > 0 && template.ResourceType != Currencies.None)
		{
			BuildingResourceTimer.Start(building);
		}
		
		GameState.EvaluatePlayerLoot(buildingCommand.crystalLoot);
		PlayerStats.ActiveInstance.UpdateResources();
		
		OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(293).Replace("[NAME]", building.Template.Name), OnscreenMessages.ActiveInstance.greenColor, false);
		
		if (WinConstructBuilding.ActiveInstance != null) WinConstructBuilding.ActiveInstance.OnBuildingConstructed(building);
	}
	
	
	private static void BuildingUpgradeCallback(BaseClientCmd command, Object parameter)
	{
		ClientCmdBuildingUpgradeResp buildingCommand = (ClientCmdBuildingUpgradeResp)command;
		
		int buildingID = buildingCommand.ID;
		
		Debug.Log("Server has accepted the upgrade of building with ID " + buildingID + ".");
		
		pendingUpgrades.Remove(buildingID);
	}
	
	private enum State
	{
		Idle,
		Pick,
		Move,
		Release,
	}
	
	private delegate void StateFunction(BaseConstruction that);
}
