/*
 * Client side of crystal mining and of buying more minings. GetMineCrystal and BuyProbes each
 * check a local condition, register a callback for the matching server response, show the
 * hourglass and push a command. Each callback hides the hourglass and deregisters itself. On
 * success it either passes the mined loot to the exploration screen or stores the new mining
 * capacity and deducts the premium cost locally.
 */
using System;
using UnityEngine;

// client part for crystal management
public class CrystalMining : MonoBehaviour
{
    public static CrystalMining ActiveInstance { get; private set; }

    void Awake()
    {
        CrystalMining.ActiveInstance = this;

        if (NetworkConnection.IsOpen())
        {
        }
    }

    public void GetMineCrystal()
    {        
        // Stops only once the position is past the capacity. With size 5, pos 5 still sends a
        // request, while pos 6 shows the message.
        if (GameState.Player.DAO.crystal_mining_pos > GameState.Player.DAO.crystal_mining_quality_size)
        {
            Message.show("[LOC] NO Mining left!", Message.AlertColor);
            return;
        }
        // The callback is registered before the command is pushed, so the handler is in place when
        // the response arrives.
        CommandProcessor.RegisterCallback(typeof(ClientCmdCrystalMineResp), OnCrystalGet);
        HourGlass.ActiveInstance.Activate();
        ServerQueue.PushToServer(new ServerCmdCrystalMine());
    }

    void OnCrystalGet(BaseClientCmd command, UnityEngine.Object parameter)
    {
        HourGlass.ActiveInstance.Activate(false);
        // Deregistering here lets each request be answered once.
        CommandProcessor.DeregisterCallback(typeof(ClientCmdCrystalMineResp), OnCrystalGet);
        ClientCmdCrystalMineResp mineResponse = (ClientCmdCrystalMineResp)command;
        if (mineResponse.ErrorCode == (int)ErrorCode.NoError)
        {
            ExplorationScreen.ActiveInstance.DisplayResultCrystal(mineResponse.crystalLoot);
        }
        else
        {
            Debug.LogError("Errorcode 1, CrystalSack is null!");
        }
    }

    public int RemainingMinings
    {
        // Capacity minus position, for example 8 - 3 = 5. It goes negative if the position passes
        // the capacity.
        get{return GameState.Player.DAO.crystal_mining_quality_size - GameState.Player.DAO.crystal_mining_pos;}
    }

    public void moveToPlayerInventory(CrystalLootDAO l)
    {
        GameState.EvaluatePlayerLoot(l);
        PlayerStats.ActiveInstance.UpdateResources();        
    }

    public void BuyProbes()
    {
        // When the premium check fails, nothing is sent and no callback is registered.
        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Premium, GameConfiguration.CrystalMiningSetCost, false))
            return;
        CommandProcessor.RegisterCallback(typeof(ClientCmdCrystalMiningBuyResp), OnMiningsGet);
        HourGlass.ActiveInstance.Activate();
        ServerQueue.PushToServer(new ServerCmdCrystalMiningBuy());
    }

    void OnMiningsGet(BaseClientCmd command, UnityEngine.Object parameter)
    {
        HourGlass.ActiveInstance.Activate(false);
        CommandProcessor.DeregisterCallback(typeof(ClientCmdCrystalMiningBuyResp), OnMiningsGet);
        ClientCmdCrystalMiningBuyResp buyResponse = (ClientCmdCrystalMiningBuyResp)command;
        if (buyResponse.ErrorCode == (int)ErrorCode.NoError)
        {
            // The capacity comes from the server response, while the local powerCore balance is
            // reduced by the configured cost before the resources are redrawn.
            GameState.Player.DAO.crystal_mining_quality_size = buyResponse.crystalMiningQualitySize;
            GameState.Player.DAO.powerCore -= GameConfiguration.CrystalMiningSetCost;
            PlayerStats.ActiveInstance.UpdateResources();
            ExplorationScreen.ActiveInstance.OnProbesBought();
        }
        else
        {
            Debug.LogError("Errorcode 1, Buying Minings failed!");
        }
    }

    void OnEnable()
    {
        
    }
}
