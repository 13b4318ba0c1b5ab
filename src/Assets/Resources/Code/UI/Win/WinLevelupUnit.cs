/*
 * Builds a level-up panel for one unit, with one row for each resource the next level costs plus a
 * final energy row, and walks the player through paying them one at a time. Setup reads the
 * next-level template and counts the unpaid rows into baseResourcesToDo. AddResource gates each
 * click: it asks WinResourceMissingNew to check the amount, then either sends the payment at once
 * or leaves doAddResource as that window's confirm callback. doAddResource registers
 * UpgradeResponseCallback before queuing the server command. The callback applies the new unit
 * data and lowers the counter. When the template changes, it also swaps the unit's model and
 * refreshes the hangar.
 */
using UnityEngine;
using System;

public class WinLevelupUnit : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, so the instance that woke most recently is the one other code reaches.
	/// </summary>
	public static WinLevelupUnit ActiveInstance { get; private set; }
	
	public LevelAndNameCombo Title;
	public tk2dTextMesh Subtitle;
	public Transform statComboPosition;
	public UpgradeActionPrefab ActionPrefab;
	public tk2dUIItem Closer;
	public tk2dUIItem CloseButton;
	
	
	/// <summary>
	/// Number of resource rows shown but not yet paid. Setup adds one per unpaid row and each
	/// successful server reply subtracts one. The energy row is enabled only when this reaches
	/// zero.
	/// </summary>
	int baseResourcesToDo;
	
	/// <summary>
	/// The row whose payment is being processed; doAddResource and UpgradeResponseCallback both
	/// read it, so it must still point at the clicked row when the reply arrives.
	/// </summary>
	UpgradeActionPrefab currentAction;
	/// <summary>
	/// The energy row, always created last; its enabled state follows baseResourcesToDo.
	/// </summary>
	UpgradeActionPrefab finalAction;
	
	Vector3 targetPosition;
	Vector3 startPosition;
	/// <summary>
	/// Jewel amount subtracted locally from powerCore after the server confirms; set to zero for
	/// every non-jewel row.
	/// </summary>
	int currentJewelCost;
	Unit unit;
	
	void Awake() {
		ActiveInstance = this;
		
		targetPosition = transform.localPosition;
		startPosition = targetPosition;
		startPosition.y -= 5.3f;
	}
	
	private void setupStats() {
		StatCombo.create(statComboPosition, null, unit, 1);
	}
	

	
	public void Setup(Unit selection) {
		unit = selection;
		
		Title.Setup(unit.Template.Level, unit.Template.Name);
		// The subtitle shows the level after the current one; for example, a level 3 unit puts "4"
		// into [LEVEL].
		Subtitle.text = StringDB.Get(119).Replace("[LEVEL]", ""+((unit.Template.Level +1)));
		
		UnitTemplate nextLevelTemplate = TemplateDB.GetNextLevelUnitTemplate(selection.Template);
		setupStats();
		
		// The template row stays hidden and is only cloned. Each clone is placed at listPointer
		// and moved under the template's parent.
		ActionPrefab.gameObject.SetActive(false);
		
		Vector3 listPointer = ActionPrefab.gameObject.transform.position;
		
		UpgradeActionPrefab nextAction;

		
		// Rows exist only for costs above zero. Each row checks the unit's status bitmask for that
		// currency's flag to tell whether it was already paid. listPointer moves down 0.75 per
		// row, so with banana and iron costs the energy row lands 1.5 below the template.
		if (nextLevelTemplate.CostBanana > 0) {

			nextAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
			bool isDone = BitMaskOp.AreAnySet(unit.DAO.status, (int)Currencies.Banana);
			nextAction.setUp(Currencies.Banana, nextLevelTemplate.CostBanana,  isDone,
				StringDB.getUnitUpgradeFlavourString(unit.DAO.id,Currencies.Banana),
				true
			);
			
			nextAction.gameObject.SetActive(true);
			nextAction.gameObject.transform.position = listPointer;
			nextAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
			
			 
			
			listPointer.y -= 0.75f;
			if (!isDone) baseResourcesToDo++;
		}
		
		if (nextLevelTemplate.CostOxygen > 0) {
			nextAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
			bool isDone = BitMaskOp.AreAnySet(unit.DAO.status, (int)Currencies.Oxygen);
			nextAction.setUp(Currencies.Oxygen, nextLevelTemplate.CostOxygen,  isDone,
				StringDB.getUpgradeFlavourString(unit.DAO.id,Currencies.Oxygen),
				true
			);
			
			nextAction.gameObject.SetActive(true);
			nextAction.gameObject.transform.position = listPointer;
			nextAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;	

			listPointer.y -= 0.75f;
			if (!isDone) baseResourcesToDo++;
		}
	
		if (nextLevelTemplate.CostIron > 0) {
			nextAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
			bool isDone = BitMaskOp.AreAnySet(unit.DAO.status, (int)Currencies.Iron);
			nextAction.setUp(Currencies.Iron, nextLevelTemplate.CostIron,  isDone,
				StringDB.getUpgradeFlavourString(unit.DAO.id,Currencies.Iron),
				true
			);
			
			nextAction.gameObject.SetActive(true);
			nextAction.gameObject.transform.position = listPointer;
			nextAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;	 
			
			listPointer.y -= 0.75f;
			if (!isDone) baseResourcesToDo++;
		}
		
		// Jewel costs are tracked under the Premium currency and its status flag.
		if (nextLevelTemplate.CostJewels > 0) {
			nextAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
			bool isDone = BitMaskOp.AreAnySet(unit.DAO.status, (int)Currencies.Premium);
			nextAction.setUp(Currencies.Premium, nextLevelTemplate.CostJewels,  isDone,
				StringDB.getUpgradeFlavourString(unit.DAO.id,Currencies.Premium),
				true
			);
			
			nextAction.gameObject.SetActive(true);
			nextAction.gameObject.transform.position = listPointer;
			nextAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;	 
			
			listPointer.y -= 0.75f;
			if (!isDone) baseResourcesToDo++;
		}
		
		
		
		// The energy row is never marked done here and is not counted in baseResourcesToDo, so its
		// enabled state depends only on the other rows.
		finalAction = Instantiate(ActionPrefab) as UpgradeActionPrefab;
		finalAction.setUp(Currencies.Energy, nextLevelTemplate.CostEnergy,  false,
				StringDB.Get(352),
				true
		);
		
		finalAction.gameObject.SetActive(true);
		finalAction.gameObject.transform.position = listPointer;
		finalAction.gameObject.transform.parent = ActionPrefab.gameObject.transform.parent;
		
		listPointer.y -= 0.75f;
		
		// all actions done
		finalAction.SetEnabled((baseResourcesToDo == 0));

	}
	

	
	public void AddResource(UpgradeActionPrefab upgradeActionPrefab) {
		
		currentAction = upgradeActionPrefab;
		
		// Clicks on rows that are already done are ignored.
		if (!currentAction.isDone) {
			// energy requires all items to be finished
			if (currentAction.resourceType == Currencies.Energy && baseResourcesToDo > 0) {
				OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(224), OnscreenMessages. ActiveInstance.alertColor, false);
				return;
			}
			
			// checkResource returns true when the player's stock covers the amount. Otherwise it
			// opens the missing-resource window, and doAddResource is handed over to run after a
			// successful purchase there.
			if (WinResourceMissingNew.ActiveInstance.checkResource( currentAction.resourceType, currentAction.resourceAmount )) {
				 // resource is not missing
				 
				if ( currentAction.resourceType == Currencies.Premium) {
					// also request currency
					currentJewelCost = currentAction.resourceAmount;
					doAddResource();
				} else {
					currentJewelCost = 0;
					doAddResource();
				}
			} else {
				// add eventhandler to complete the resource adding
				currentJewelCost = currentAction.resourceType == Currencies.Premium ? currentAction.resourceAmount : 0;
				// checkResource clears ExecuteConfirmCallback at its start, so the callback has to
				// be assigned after that call returns.
				WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = doAddResource;
				
			}
			
		}
	}
	
	/// <summary>
	/// Shows the hourglass and registers the reply handler before the command is pushed, so the
	/// handler is in place when the response is processed. It also posts an on-screen note of the
	/// amount and currency spent.
	/// </summary>
	public void doAddResource() {
		
		HourGlass.ActiveInstance.Activate(true);
		CommandProcessor.RegisterCallback(typeof(ClientCmdUnitUpgradeResp), this.UpgradeResponseCallback, this);
		
		ServerCmdUnitUpgrade upgradeCommand = new ServerCmdUnitUpgrade(unit.DAO.id, (int)currentAction.resourceType);
		ServerQueue.PushToServer(upgradeCommand);
		
		OnscreenMessages.ActiveInstance.Enqueue(unit.Template.Name + ": " + StringDB.Get(225).Replace("[AMOUNT]", ""+currentAction.resourceAmount).Replace("[CURRENCY]", StringDB.getStringForResource(currentAction.resourceType)), OnscreenMessages.ActiveInstance.defaultColor, false);
	}
	
	private void UpgradeResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
		HourGlass.ActiveInstance.Activate(false);
		// Deregistering first means each upgrade request is handled by exactly one reply.
		CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitUpgradeResp), this.UpgradeResponseCallback);
		
		ClientCmdUnitUpgradeResp cmd = (ClientCmdUnitUpgradeResp)command;
		
		if (cmd.ErrorCode == (int)ErrorCode.NoError) {
			
			currentAction.setIsDone();
			baseResourcesToDo--;
			
			
			
			// do evaluate loot, too
			UnitDAO newUnitData = cmd.unit;
			
			// playerUnit, looked up by the id in the reply, receives the new view, while unit is
			// the object updated by SetData.
			Unit playerUnit = GameState.FindPlayerUnit(newUnitData.id);
			UnitTemplate template = TemplateDB.GetUnitTemplateByID(newUnitData.unit_ref);
			GameObject newSkin = PrefabDB.GetUnitPrefab(template.TypeID, template.Level);
			UnitTemplate currentTemplate = unit.Template;
			
		
			unit.SetData(newUnitData, template);
			// currentJewelCost is zero for non-jewel rows, so powerCore changes here only after a
			// jewel payment.
			GameState.Player.DAO.powerCore -= currentJewelCost;
			GameState.EvaluatePlayerLoot(cmd.crystalLoot);
			GameState.UpdatePlayerBuildings(cmd.buildings);
			
			
			PlayerStats.ActiveInstance.UpdateResources();
			
			// An unchanged template means the level did not change, so only the energy row is
			// re-evaluated. A different template means the level changed: the old view is replaced
			// with the new level's prefab at the same parent and local position, and the hangar is
			// refreshed.
			if (currentTemplate == template) {
				// do not exchange skin

				finalAction.SetEnabled( (baseResourcesToDo == 0) );
				
			} else {
				// The model swap needs both a current view and a prefab for the new level; the
				// hangar refresh below runs in either case.
				if (unit.View != null && newSkin != null) {
					Transform parent = unit.View.transform.parent;
					Vector3 localPos = unit.View.transform.localPosition;
					UnityEngine.Object.Destroy(unit.View);
							

						
					
					GameObject go = Instantiate(newSkin) as GameObject;
					go.name = playerUnit.GetInstanceName();
		
					playerUnit.View = go; 
					go.transform.parent = parent;
					go.transform.localPosition = localPos; 
					
					OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(293).Replace("[NAME]", playerUnit.Template.Name).Replace("[LEVEL]", ""+playerUnit.Template.Level), OnscreenMessages.ActiveInstance.greenColor, false);
				}
				
				
				WinHangar.ActiveInstance.updateDecks();
			
				WinHangar.ActiveInstance.closeAllSubwindows();
				
				WinHangar.ActiveInstance.ReactivateUnitContext();
					
			}
			
			
		} else {
			// there was an error
			
			Debug.LogError("server responded with errorcode: " + cmd.ErrorCode);
		}
	}


	
	

	
	

	
	

	/// <summary>
	/// remove and destroy both deactivate and destroy the window without calling the hangar, unlike
	/// CloseWin.
	/// </summary>
	public void remove() {
		destroy();
	}
	
	public void destroy() {
				
		gameObject.SetActive(false);
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Clones the library prefab and sets it up for the chosen unit.
	/// </summary>
	public static WinLevelupUnit create(Unit selection) {
		WinLevelupUnit wLevelup = (WinLevelupUnit) Instantiate(PrefabLibrary.ActiveInstance.WinLevelupUnit);
		wLevelup.Setup(selection);
		return wLevelup;
	}
	
	
	private void CloseWin() {
		gameObject.SetActive(false);
		Destroy(this.gameObject);
		WinHangar.ActiveInstance.CloseLevelupWin();
	}
	
	
	/// <summary>
	/// Click handlers are bound only while the window is enabled and are removed on disable, so a
	/// destroyed window leaves none attached.
	/// </summary>
	void OnEnable() {
		Closer.OnClick += CloseWin;
		CloseButton.OnClick += CloseWin;
	}
	
	
	void OnDisable() {
		Closer.OnClick -= CloseWin;
		CloseButton.OnClick -= CloseWin;
	}
}
