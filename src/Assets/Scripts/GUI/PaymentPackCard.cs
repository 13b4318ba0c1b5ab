/*
 * Displays one premium currency pack and starts its purchase when clicked. Awake fills the amount
 * and discount from server tier data and picks the store item whose local id ends with Tier. Start
 * then prints that item's local price, and a click closes all windows and buys it.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUIItem))]
public class PaymentPackCard : MonoBehaviour {
	
	public int amount;				// [credits]
	public float cost;				// [dollar]
	public int discount;			// [percent]
	
	public tk2dTextMesh amountText;
	public tk2dTextMesh costText;
	public tk2dTextMesh discountText;

	public string Tier;
	
	private PurchasableItem item;
	
	private MobilePaymentSetupDAO tierData;
	
	void BuyPremiumCurrency() {
		WindowManager.closeAllWindows();
		PaymentController.Purchase(item.LocalId);
	}
	
	void Awake () {
		
		tierData = PaymentServerSetup.GetTierData(Tier);
		if(tierData != null) {
			amountText.text = ""+tierData.bonus*16;
			if(tierData.bonus > tierData.basis) {
				this.discountText.gameObject.SetActive(true);
				// The discount is the bonus above the basis as a percentage; a basis of 100 and a
				// bonus of 125 give 25%.
				this.discountText.text = ((float)(tierData.bonus - tierData.basis) / tierData.basis * 100).ToString() + "%";
			} else {
				this.discountText.gameObject.SetActive(false);
			}
		}
		
		// init data from SKU DB
		foreach(PurchasableItem pi in PaymentController.Items) {
			// The first item whose id ends with the tier name is used.
			if(pi.LocalId.EndsWith(Tier)) {
				item = pi;
				break;
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		// Prints the price with two decimals followed by the currency symbol, e.g. "4.99 USD".
		costText.text = string.Format("{0:f2}", item.priceInLocalCurrency) + " " + item.isoCurrencySymbol;
	}
	
	
	void OnEnable() {
		gameObject.GetComponent<tk2dUIItem>().OnClick += this.BuyPremiumCurrency;
	}
	
	void OnDisable() {
		gameObject.GetComponent<tk2dUIItem>().OnClick -= this.BuyPremiumCurrency;
	}
}
