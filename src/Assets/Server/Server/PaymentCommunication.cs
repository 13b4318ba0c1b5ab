/*
 * Sends purchase receipts and blacklist checks to a payment server as Unity coroutines that post
 * form data and hand the text reply to a handler. Each request signs its fields with a lowercase
 * hex MD5 of the shared Salt followed by the field values, in a fixed order the server must
 * reproduce. PaymentRequest's reply goes to PaymentHandler, which clears the pending purchase in
 * PaymentController. BlacklistRequest's reply goes to BlacklistHandler, which can set
 * PaymentController.BlacklistChecked. One static MD5 provider is shared by every method here.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class PaymentCommunication
{
    const string Salt = "<SALT_PLACEHOLDER>";

    /// <summary>
    /// Read once at type initialisation. If GAME_SERVER_HOST is set, requests go over plain http to
    /// that host; otherwise they go to the fixed https host. The same path is appended in both
    /// cases.
    /// </summary>
    static readonly string PaymentUrl = (Environment.GetEnvironmentVariable("GAME_SERVER_HOST") == null ? "https://payments.example" : "http://" + Environment.GetEnvironmentVariable("GAME_SERVER_HOST")) + "/mobile/mobilepay.php";

    static MD5CryptoServiceProvider cryptoProvider = new MD5CryptoServiceProvider();

    internal static IEnumerator PaymentRequest (long userID, int gameID, string countryCode, int serverID, int payArtID, string packageID, string shopReceiptID)
    {
        // All hashing finishes before the first yield, so two running coroutines never interleave
        // on the shared provider.
        cryptoProvider.Initialize();

        string receiptID = GetRandomString (16);
        Debug.Log(receiptID);

        // The server must rebuild this exact concatenation, so reordering, adding or removing a
        // value breaks the signature unless the server changes with it.
        string hashInput = Salt + userID + gameID + countryCode + serverID + payArtID + packageID + receiptID;
        byte[] hashBytes = cryptoProvider.ComputeHash (Encoding.UTF8.GetBytes (hashInput));
        // BitConverter yields pairs joined by dashes, such as "9A-0B-..."; dropping the dashes and
        // lowering the case gives the 32-character hex digest.
        string hash = BitConverter.ToString (hashBytes).Replace ("-", string.Empty).ToLower ();

        WWWForm form = new WWWForm ();
        form.AddField ("user", userID.ToString ());
        form.AddField ("game", gameID);
        form.AddField ("land", countryCode);
        form.AddField ("server", serverID);
        form.AddField ("payart", payArtID);
        form.AddField ("packid", packageID);
        form.AddField ("hash", hash);
        // "request" carries the store receipt, while "receipt_id" carries the random ID generated
        // above.
        form.AddField ("request", shopReceiptID);
        form.AddField ("receipt_id", receiptID);
        WWW www = new WWW (PaymentUrl, form);
        yield return www;

        // On a transport error the pending entry in PlayerPrefs is kept, so
        // PaymentController.Update resends it once ResendPeriod has elapsed.
        if (www.error != null)
        {
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(315), OnscreenMessages.ActiveInstance.alertColor, false);
        }
        else
        {
            PaymentHandler (www.text);
        }
    }


    const string BlacklistUrl = "https://payments.example/mobile/checkblack.php";
    internal static IEnumerator BlacklistRequest (long userID, int gameID, string countryCode, int serverID, int payArtID)
    {
        cryptoProvider.Initialize();

        string hashInput = Salt + userID + gameID + countryCode + serverID + payArtID;
        byte[] hashBytes = cryptoProvider.ComputeHash (Encoding.UTF8.GetBytes (hashInput));
        string hash = BitConverter.ToString (hashBytes).Replace ("-", string.Empty).ToLower ();

        WWWForm form = new WWWForm ();
        form.AddField ("user", userID.ToString ());
        form.AddField ("game", gameID);
        form.AddField ("land", countryCode);
        form.AddField ("server", serverID);
        form.AddField ("payart", payArtID);
        form.AddField ("hash", hash);
        WWW www = new WWW (BlacklistUrl, form);
        yield return www;

        // Runs after the reply arrives and logs the URL together with the encoded form body.
        Debug.Log (www.url + " | " + Encoding.UTF8.GetString (form.data));
        if (www.error != null)
        {
            Debug.LogError (www.error);
        }
        else
        {
            BlacklistHandler (www.text);
        }
    }

    /// <summary>
    /// Returns the first length characters of a 32-character hex digest computed over frame timing
    /// and two random numbers. A length above 32 makes Substring throw.
    /// </summary>
    static string GetRandomString (int length)
    {
        cryptoProvider.Initialize();

        string s = Time.deltaTime + UnityEngine.Random.Range (1, 999999) + "arehgahrahaeh" + UnityEngine.Random.Range (1, 999999) + "dthadhahahaehtaej" + Time.time;
        byte[] hb = cryptoProvider.ComputeHash (Encoding.UTF8.GetBytes (s));
        return BitConverter.ToString (hb).Replace ("-", string.Empty).ToLower ().Substring (0, length);
    }

    static void BlacklistHandler(string response)
    {
        if (response == "ok")
        {
            PaymentController.BlacklistChecked = true;
        }
        else
        {
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(316), OnscreenMessages.ActiveInstance.alertColor, false);
        }
    }

    /// <summary>
    /// Any server reply, "ok" or not, clears the stored pending payment and stops the resend timer;
    /// only transport errors leave the entry for a retry.
    /// </summary>
    static void PaymentHandler (string response)
    {
        PaymentController.DeletePending ();
        PaymentController.PurchaseForwarded ();

        if (response == "ok")
        {
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(317), OnscreenMessages.ActiveInstance.greenColor, false);
        }
        else
        {
            Debug.LogWarning(("Payment error: " + response));
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(318), OnscreenMessages.ActiveInstance.alertColor, false);
        }
    }
}
