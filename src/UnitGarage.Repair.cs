using UnityEngine;

public partial class UnitGarage
{
    private void RepairUnit()
    {
        int hpMissing = unit.Template.HullStrength - unit.BattleState.HullStrength;
        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Energy, (int)(GameConfiguration.UnitRepairCostPerHp * hpMissing), false))
        {
            return;
        }
        HourGlass.ActiveInstance.Activate(true);
        CommandProcessor.RegisterCallback(typeof(ClientCmdUnitRepairResp), UnitRepairCallback, this);
        ServerCmdUnitRepair cmd = new ServerCmdUnitRepair(unit.DAO.id);
        ServerQueue.PushToServer(cmd);
    }

    private static void UnitRepairCallback(BaseClientCmd command, Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdUnitRepairResp), UnitRepairCallback);
        HourGlass.ActiveInstance.Activate(false);
        ClientCmdUnitRepairResp cmd = (ClientCmdUnitRepairResp)command;
        UnitGarage garage = (UnitGarage)parameter;
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            Message.show(StringDB.Get(234), Message.GreenColor);
            garage.unit.SetData(cmd.unit);
            GameState.UpdatePlayerBuildings(cmd.buildings);
            WinHangar.ActiveInstance.updateDecks();
            CarrierSlotDeck.ActiveInstance.UpdateDecks();
        }
        else
        {
            Message.show("ERROR: Unit repair failed", Message.AlertColor);
            Debug.LogError("ERROR: Unit repair failed");
        }
        garage.closeWin();
    }
}
