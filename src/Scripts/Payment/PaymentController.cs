/*
 * Drives in-app purchases through Unibiller and makes sure each completed store receipt reaches
 * the payment server. A completed purchase is saved in PlayerPrefs and posted through
 * PaymentCommunication. The saved entry blocks further purchases until PaymentCommunication gets
 * any reply and calls DeletePending. Update resends the saved receipt on a timer, so an entry that
 * outlives a failed request or an app restart is retried.
 */
using UnityEngine;
using Unibill;

public sealed class PaymentController : MonoBehaviour
{
    private const int GameID = 98;

    private const int ServerID = 1;

    private const float ResendPeriod = 600.0f;

    private const int PayArtID = 71;

    /// <summary>
    /// Seconds until the next resend check. The starting value of 10 means a receipt left from an
    /// earlier session is resent about ten seconds after launch; at or below zero the countdown
    /// stops.
    /// </summary>
    private static float resendTimer = 10;

    public static PurchasableItem[] Items { get; private set; }

    /// <summary>
    /// True from Purchase until the store reports a cancel or failure, or until the server answers
    /// the forwarded receipt. It stays true through transport errors.
    /// </summary>
    public static bool ProcessingPurchase { get; private set; }

    public static bool BlacklistChecked { private get; set; }

    public static void DeletePending()
    {
        PlayerPrefs.DeleteKey("DSB_PendingPayment");
        PlayerPrefs.DeleteKey("DSB_PendingPaymentId");
        resendTimer = -10f;
    }

    public static bool Purchase(string packetId)
    {
        // Only one unconfirmed receipt may be stored at a time. If one is stored, or the biller is
        // not ready, the method returns false without starting anything.
        if (!PlayerPrefs.HasKey("DSB_PendingPayment") && Unibiller.Initialised)
        {
            ProcessingPurchase = true;
            HourGlass.ActiveInstance.Activate(true);
            Unibiller.initiatePurchase(packetId);
            return true;
        }

        return false;
    }

    internal static void PurchaseForwarded()
    {
        ProcessingPurchase = false;
    }

    private static void OnCancelled(PurchasableItem item)
    {
        ProcessingPurchase = false;
        HourGlass.ActiveInstance.Activate(false);
    }

    private static void OnFailed(PurchasableItem item)
    {
        ProcessingPurchase = false;
        HourGlass.ActiveInstance.Activate(false);
    }

    private void OnPurchased(PurchaseEvent purchaseEvent)
    {
        Tracker.TrackPayment(purchaseEvent);
        HourGlass.ActiveInstance.Activate(false);
        // Stored before sending, so the receipt survives a failed request or an app exit.
        PlayerPrefs.SetString("DSB_PendingPayment", purchaseEvent.Receipt);
        PlayerPrefs.SetString("DSB_PendingPaymentId", purchaseEvent.PurchasedItem.LocalId);
        resendTimer = ResendPeriod;
        StartCoroutine(PaymentCommunication.PaymentRequest(GameState.Player.DAO.userId, GameID, GameConfiguration.Language, PaymentController.ServerID, PayArtID, purchaseEvent.PurchasedItem.LocalId, purchaseEvent.Receipt));
    }

    private static void OnInit(UnibillState state)
    {
        if (state == UnibillState.SUCCESS)
        {
            Items = Unibiller.AllPurchasableItems;
        }
        else
        {
            OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(314), OnscreenMessages.ActiveInstance.alertColor, false);
        }
    }

    /// <summary>
    /// The static state outlives instances, so it is reset here. OnDestroy removes the same
    /// handlers, so a destroyed component's OnPurchased is no longer called.
    /// </summary>
    private void Awake()
    {
        Items = new PurchasableItem[0];
        ProcessingPurchase = false;
        BlacklistChecked = false;

        Unibiller.onBillerReady += OnInit;
        Unibiller.onPurchaseCompleteEvent += OnPurchased;
        Unibiller.onPurchaseFailed += OnFailed;
        Unibiller.onPurchaseCancelled += OnCancelled;
        Unibiller.Initialise();
    }

    private void OnDestroy()
    {
        Unibiller.onBillerReady -= OnInit;
        Unibiller.onPurchaseCompleteEvent -= OnPurchased;
        Unibiller.onPurchaseFailed -= OnFailed;
        Unibiller.onPurchaseCancelled -= OnCancelled;
    }

    private void Update()
    {
        if (resendTimer > 0.0f)
        {
            // Unscaled time keeps the countdown running even while Time.timeScale is zero.
            resendTimer -= Time.unscaledDeltaTime;
            if (resendTimer <= 0.0f && PlayerPrefs.HasKey("DSB_PendingPayment"))
            {
                resendTimer = ResendPeriod;
                // The literal 1 has the same value as ServerID.
                StartCoroutine(PaymentCommunication.PaymentRequest(GameState.Player.DAO.userId, GameID, GameConfiguration.Language, 1, PayArtID, PlayerPrefs.GetString("DSB_PendingPaymentId", string.Empty), PlayerPrefs.GetString("DSB_PendingPayment", string.Empty)));
            }
        }
    }
}
