/*
 * Fetches per-tier mobile payment settings from the game server and credits the payments the
 * server reports. NetworkSetup registers both callbacks before pushing the setup command, so the
 * reply cannot arrive unhandled. The setup callback deregisters itself after one reply; the
 * payment callback stays registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PaymentServerSetup
{
    private static List<MobilePaymentSetupDAO> PaymentSetupList = new List<MobilePaymentSetupDAO>();

    public static void NetworkSetup()
    {
        CommandProcessor.RegisterCallback(typeof(ClientCmdMobilePaymentSetupResp), PaymentSetupResponseCallback);
        CommandProcessor.RegisterCallback(typeof(ClientCmdPayment), PaymentCallback);

        ServerQueue.PushToServer(new ServerCmdMobilePaymentSetup());
    }

    /// <summary>
    /// Linear search that returns the first matching tier. It returns null if no tier matches or if
    /// the setup reply has not arrived yet.
    /// </summary>
    public static MobilePaymentSetupDAO GetTierData(string tier)
    {
        foreach (MobilePaymentSetupDAO msDAO in PaymentSetupList)
        {
            if (msDAO.tier == tier)
            {
                return msDAO;
            }
        }

        return null;
    }
    
    private static void PaymentSetupResponseCallback(BaseClientCmd command, UnityEngine.Object parameter)
    {
        CommandProcessor.DeregisterCallback(typeof(ClientCmdMobilePaymentSetupResp), PaymentSetupResponseCallback);
        ClientCmdMobilePaymentSetupResp respCommand = (ClientCmdMobilePaymentSetupResp)command;

        // An ErrorCode of -1 means success. Entries are appended without clearing, so a second
        // setup reply would add duplicates, and GetTierData returns the first match.
        if (respCommand.ErrorCode == -1)
        {
            foreach (MobilePaymentSetupDAO msDAO in respCommand.mpsList)
            {
                PaymentSetupList.Add(msDAO);
            }
        }
        else
        {
            Debug.LogError("PaymentServerSetup failed (" + respCommand.ErrorCode + ")!");
        }
    }

    private static void PaymentCallback (BaseClientCmd command, UnityEngine.Object parameter)
    {
        ClientCmdPayment paymentCmd = (ClientCmdPayment)command;

        if (paymentCmd.ErrorCode == -1)
        {
            // Adds the credited amount to the local player, refreshes the resource display, then
            // shows string 319 with [AMOUNT] replaced by the amount.
            GameState.Player.DAO.powerCore += paymentCmd.payment;
            PlayerStats.ActiveInstance.UpdateResources();
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(319).Replace("[AMOUNT]", paymentCmd.payment.ToString ()), OnscreenMessages.ActiveInstance.greenColor, false);
        }
        else
        {
            Debug.LogError ("Payment failed (" + paymentCmd.ErrorCode + ")!");
        }
    }
}
