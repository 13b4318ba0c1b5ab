/*
 * Opens a payment window on click. On first use it creates the window under the top-left GUI
 * parent; after that it switches the window between Close and Show.
 */
using UnityEngine;

public class PaymentButton : MonoBehaviour {
	
	tk2dUIItem trigger;
	WinPayment window;
	
	public void TogglePaymentWindow() {
		if(window == null) {
			window = Instantiate(PrefabLibrary.ActiveInstance.WinPayment) as WinPayment;
			window.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiTopLeft;
			window.transform.localPosition = Vector3.zero;
			window.Setup();
			window.Show();
		} else {
			if(window.gameObject.activeSelf) {
				window.Close();
			} else {
				window.Show();
			}
		}
	}
	
	void OnEnable() {
		trigger.OnClick += TogglePaymentWindow;
	}
	
	void Awake() {
		// Fetched in Awake, which runs before OnEnable, so the trigger exists when the handler is
		// attached.
		trigger = GetComponent<tk2dUIItem>();
	}
	
	void OnDisable() {
		trigger.OnClick -= TogglePaymentWindow;
	}
}
