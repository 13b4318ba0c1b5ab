/*
 * Drives the battle overlay: it shows an opponent, starts and ends live battles and replays, and
 * offers a paid repair of all damaged units. Activate opens or closes the overlay; the start
 * button calls BeginBattle, which checks the carrier, hands the carrier's units to BattleManager
 * and sets InBattle. While InBattle is set, LateUpdate polls for a win, a loss or a timeout and
 * calls EndBattle, which stores the outcome for the delayed result screen. The cost computed by
 * CalculateRepairAllCost is cached in repairAllCost, and repairAllUnits later reads that cached
 * value. Button handlers are attached in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class BattleUi : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static RepairAllCallback reaches the overlay through it.
    /// </summary>
    public static BattleUi ActiveInstance { get; private set; }

    public tk2dUIItem ButtonStartBattle;
    public tk2dUIItem ButtonEndBattle;
    public GameObject StartButton;
    public BattleOpponentGui OpponentGui;
    public BattleResultScreen resultScreen;
    public tk2dUIItem RepairAllButton;
    public tk2dTextMesh RepairAllLabel;
    public tk2dTextMesh RepairAllCostText;

    private HomeBase currentBase;
    private DistanceCamera distanceCamera;

    /// <summary>
    /// Captured in EndBattle and read later by DelayedResult, after BattleManager has already been
    /// torn down.
    /// </summary>
    private bool battleWon;
    /// <summary>
    /// Cached by CalculateRepairAllCost; repairAllUnits checks the player's premium funds against
    /// this value without recomputing it.
    /// </summary>
    private int repairAllCost = 0;

    public bool InBattle { get; private set; }
    public bool InReplay { get; private set; }

    /// <summary>
    /// Closing the overlay during a live battle ends that battle first, so BattleManager is never
    /// left running after the overlay is gone.
    /// </summary>
    public void Activate(bool value, bool allowAttack = true, LootDAO loot = null)
    {
        gameObject.SetActive(value);
        StartButton.SetActive(allowAttack);

        PlayerStats.ActiveInstance.SetVisible(!value);
        OpponentGui.gameObject.SetActive(value);

        if (!allowAttack)
        {
            // Shown when attacking is not allowed; the opponent's name replaces the [USERNAME]
            // placeholder in the message text.
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(218).Replace("[USERNAME]", GameState.Opponent.DAO.name), Message.DefaultColor, false);
        }

        if (value)
        {
            Debug.Log(GameState.Opponent.DAO.name);
            OpponentGui.Show();
            OpponentGui.Setup(GameState.Opponent);
            if (allowAttack)
            {
                OpponentGui.DisplayLoot(loot);
                var cost = CalculateRepairAllCost();
                RepairAllCostText.text = cost.ToString();
                // The repair offer appears only above 5, so a cost of 5 keeps the button hidden
                // and a cost of 6 shows it.
                RepairAllButton.gameObject.SetActive(cost > 5);
            }
        }
        else
        {
            if (InBattle)
            {
                BattleManager.EndBattle();
                InBattle = false;

                PlayerStats.ActiveInstance.SetVisible(true);
            }

            BattleGrid.Hide();
            if (WinBattleUnits.ActiveInstance != null)
            {
                WinBattleUnits.ActiveInstance.hide();
            }
        }
    }

    /// <summary>
    /// Repeats BeginBattle's camera, sound and menu setup but skips the carrier checks and the
    /// BattleManager setup, and sets InReplay instead of InBattle so LateUpdate does not poll this
    /// replay.
    /// </summary>
    public void BeginReplay()
    {
        InReplay = true;

        OpponentGui.StartBattle();
        OpponentGui.Setup(GameState.Opponent);
        PlayerStats.ActiveInstance.SetVisible(false);
        BuildingContext.removeCurrent();
        ButtonEndBattle.gameObject.SetActive(true);

        GuiMain.ActiveInstance.showMainMenu(false);

        Soundman.ActiveInstance.setBattleLoop(true);

        currentBase = BasesManager.CurrentHomeBase;
        StartButton.SetActive(false);

        BattleGrid.Show();

        distanceCamera.SwitchToCamMode(currentBase.transform, distanceCamera.ModeBattle, currentBase.HomePlanet.OrbitRotation);
    }

    public void EndReplay()
    {
        // BattleReplay is stopped only while ReplayManager reports an active replay; the UI is
        // reset either way.
        if (ReplayManager.IsActive())
        {
            BattleReplay.EndReplay();
        }
        BattleGrid.Hide();
        ButtonEndBattle.gameObject.SetActive(false);
        OpponentGui.EndBattle();
        InReplay = false;

        Soundman.ActiveInstance.setBattleLoop(false);
        GuiMain.ActiveInstance.showMainMenu(true);
        
    }

    public void ShowResultScreen(ClientCmdBattleEndResp battleResponse = null)
    {
        OpponentGui.Hide();
        // The result appears after a fixed 2 second delay, using the outcome that EndBattle stored
        // in battleWon.
        StartCoroutine(DelayedResult(2f, battleResponse));
    }

    IEnumerator DelayedResult(float delayDuration, ClientCmdBattleEndResp battleResponse)
    {
        yield return new WaitForSeconds(delayDuration);

        PlayerStats.ActiveInstance.SetVisible(true);
        resultScreen.ShowResult(battleWon, battleResponse);

        // Turns off the hourglass that EndBattle switched on.
        HourGlass.ActiveInstance.Activate(false);
    }

    public void UpdateBattle()
    {
        OpponentGui.UpdateOpponent();
    }

    /// <summary>
    /// Returns true and shows an alert with a sound at the first failing check: no carrier, an
    /// empty carrier inventory, or carrier units whose hitpoints add up to less than 1.
    /// </summary>
    private bool IsBattleImpossible()
    {
        Building _carrierBuilding = GameState.Player.SpaceCarrier;
        if (_carrierBuilding == null)
        {
            Message.show("Um einen Kampf zu bestreiten, brauchst du einen Space Carrier mit Einheiten drauf!", Message.AlertColor);
            Soundman.ActiveInstance.PlayMonkeyBark();
            return true;
        }

        BuildingUnitInventory _carrierInventory = GameState.FetchPlayerBuildingUnitInventory(_carrierBuilding.ID);
        if (_carrierInventory.GetCount() == 0)
        {
            Message.show(StringDB.Get(271), Message.AlertColor);
            Soundman.ActiveInstance.PlayMonkeyBark();
            return true;
        }

        var units = new List<Unit>();
        _carrierInventory.FetchAll(units);
        int unitHP = 0;
        foreach(var unit in units)
        {
            unitHP += unit.DAO.hitpoints;
        }
        if (unitHP < 1)
        {
            Message.show(StringDB.Get(270), Message.AlertColor);
            Soundman.ActiveInstance.PlayMonkeyBark();
            // Unlike Activate, this path shows the repair button at any cost, because every
            // carrier unit is out of hitpoints.
            RepairAllCostText.text = CalculateRepairAllCost().ToString();
            RepairAllButton.gameObject.SetActive(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sums, over all player units, the missing hull strength times the per-hp core cost, truncated
    /// for each unit; at a rate of 0.5, a unit at 73 of 100 adds (int)13.5 = 13.
    /// </summary>
    int CalculateRepairAllCost()
    {
        int cost = 0;
        int hpToRepair;
        foreach (var unit in GameState.Player.Units)
        {
            hpToRepair = unit.Template.HullStrength - unit.BattleState.HullStrength;
            if (hpToRepair > 0)
                cost += (int) (GameConfiguration.UnitRepairCoreCostPerHp * hpToRepair);
        }
        repairAllCost = cost;
        return cost;
    }

    void repairAllUnits()
    {
        // Uses the cached repairAllCost, so the cost must have been calculated first in Activate
        // or IsBattleImpossible.
        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Premium,repairAllCost))
            return;

        RepairAllButton.gameObject.SetActive(true);
        HourGlass.ActiveInstance.Activate(true);
        // The callback is registered before the command is pushed, so it is already in place when
        // the response comes back.
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitRepairAllResp), RepairAllCallback, this);
        var idsToRepair = new Collection<int>();
        int hpToRepair;
        foreach (var unit in GameState.Player.Units)
		{
            // Uses the same missing-hull test as CalculateRepairAllCost, so the requested ids
            // match the units that were priced.
            hpToRepair = unit.Template.HullStrength - unit.BattleState.HullStrength;
            if(hpToRepair > 0)
                idsToRepair.Add(unit.DAO.id);
		}

        var command = new ServerCmdUnitRepairAll(idsToRepair);
        ServerQueue.PushToServer(command);
    }

    /// <summary>
    /// Static and deregistered on its first call, so each registration handles a single response;
    /// it reaches the UI through ActiveInstance.
    /// </summary>
    static void RepairAllCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitRepairAllResp), RepairAllCallback);
        HourGlass.ActiveInstance.Activate(false);
        // The button is hidden whether the repair succeeded or failed.
        ActiveInstance.RepairAllButton.gameObject.SetActive(false);
        var buyCommand = (ClientCmdUnitRepairAllResp)command;
        if(buyCommand.ErrorCode == (int)ErrorCode.NoError)
        {
            Message.show(StringDB.Get(292),Message.GreenColor);
            Debug.Log("Unit successfully repaired");
            if(buyCommand.credit != null)
            {
                // The charged amount is deducted locally from the player's power cores so the
                // resource display matches without a refetch.
                GameState.Player.DAO.powerCore -= buyCommand.credit.powerCore;
                PlayerStats.ActiveInstance.UpdateResources();
            }
            foreach(var unit in buyCommand.units)
            {
                var playerUnit = GameState.Player.FindUnit(unit.id);
                // Units in the response that the player no longer has are skipped.
                if (playerUnit != null)
                    playerUnit.SetData(unit);
            }

        } else
        {
            Debug.LogError("ERROR: Unit ALL repair failed");
        }
    }

    void BeginBattle()
    {
        if (IsBattleImpossible())
            return;

        RepairAllButton.gameObject.SetActive(false);
        OpponentGui.StartBattle();
        PlayerStats.ActiveInstance.SetVisible(false);
        BuildingContext.removeCurrent();
        ButtonEndBattle.gameObject.SetActive(true);

        GuiMain.ActiveInstance.showMainMenu(false);

        Soundman.ActiveInstance.setBattleLoop(true);

        currentBase = BasesManager.CurrentHomeBase;
        StartButton.SetActive(false);

        BattleGrid.Show();

        distanceCamera.SwitchToCamMode(currentBase.transform, distanceCamera.ModeBattle, currentBase.HomePlanet.OrbitRotation);

        // Create win menu units
        WinBattleUnits.create();

        var attackingInventory = GameState.FetchPlayerBuildingUnitInventory(GameState.Player.SpaceCarrier.ID);

        // Setup BattleManager
        var attackingUnits = new List<Unit>();
        attackingInventory.CopyUnitsTo(attackingUnits);
        // The flag tells BattleManager whether the current base is a campaign opponent.
        BattleManager.BeginBattle(attackingUnits, GameState.Opponent, currentBase.BaseType == HomeBaseType.CampaignOpponent);

        var layout = GameState.Opponent.BaseLayout;
        var attackCenterVector = Vector3.zero;
        // The camera position, converted into layout-local space and normalized, gives the side
        // the player is viewing from; the closest attack position on that side becomes the grid's
        // attack center.
        var directionToCenter = layout.GetLocal(Camera.main.transform.position);
        directionToCenter.Normalize();

        layout.FindClosestAttackPosition(directionToCenter, ref attackCenterVector);
        BattleGrid.SetAttackPosition(attackCenterVector);

        // Set last, so LateUpdate starts checking for the end of the battle only after everything
        // above is in place.
        InBattle = true;
    }

    private void EndBattle()
    {
        if(WinBattleUnits.ActiveInstance != null)
            WinBattleUnits.ActiveInstance.hide();

        // Cleared first so LateUpdate stops polling, which makes EndBattle run once per battle.
        InBattle = false;
        // Read before BattleManager.EndBattle runs below.
        battleWon = BattleManager.IsBattleWon();
        HourGlass.ActiveInstance.Activate(true);

        BattleManager.EndBattle();
        OpponentGui.EndBattle();
        ButtonEndBattle.gameObject.SetActive(false);
    }

    private void RequestEndBattle()
    {
        if (!InReplay)
            EndBattle();
        else
            EndReplay();
    }

    void Awake()
    {
        // Assigned before the overlay deactivates itself, so ActiveInstance is set even though the
        // overlay starts hidden.
        ActiveInstance = this;
        distanceCamera = Camera.main.GetComponent<DistanceCamera>();

        gameObject.SetActive(false);
        RepairAllButton.gameObject.SetActive(false);
        ButtonEndBattle.gameObject.SetActive(false);
        RepairAllLabel.text = StringDB.Get(291);
    }

    void OnEnable()
    {
        // Handlers are attached only while the overlay is enabled; OnDisable detaches the same
        // three.
        ButtonStartBattle.OnClick += BeginBattle;
        ButtonEndBattle.OnClick += RequestEndBattle;
        RepairAllButton.gameObject.SetActive(false);
        RepairAllButton.OnClick += repairAllUnits;
    }

    void OnDisable()
    {
        ButtonStartBattle.OnClick -= BeginBattle;
        ButtonEndBattle.OnClick -= RequestEndBattle;
        RepairAllButton.OnClick -= repairAllUnits;
        ButtonEndBattle.gameObject.SetActive(false);
        RepairAllButton.gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        if (!InBattle)
            return;

        var endBattle = false;

        // Any one of a win, a loss or an expired timer ends the battle.
        if (OpponentGui.BattleWon)
            endBattle = true;

        if (BattleManager.IsBattleLost())
            endBattle = true;

        if (OpponentGui.Timer.RemainingSeconds <= 0)
            endBattle = true;

        if (endBattle)
            EndBattle();
    }
}
