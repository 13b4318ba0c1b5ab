/*
 * Slides a payment window down into place, closing other windows and hiding the main menu and
 * building markers while it shows; closing reverses this. Awake records the resting position and a
 * start position five units higher, so Show must run after Awake.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinPayment : MonoBehaviour {
	public tk2dUIItem closer;
	
	public static WinPayment ActiveInstance { get; private set;}
	
	public tk2dUIItem CloseButton;
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	
	private Vector3 startPosition;
	private Vector3 targetPosition;
	
	public void Setup() {
	}
	
	public void Show() {
		WindowManager.closeAllWindows();
		WindowManager.openWin(gameObject);
		GuiMain.ActiveInstance.showMainMenu(false);
		
		transform.localPosition = startPosition;
		gameObject.SetActive(true);
		
		BuildingMarker.ShowAll(false);
		
		// Moves from the raised start position to the resting position over a quarter second.
		HOTween.To(transform, 0.25f, new TweenParms().Prop("localPosition", targetPosition, false));		
	}
	
	public void Close() {	
		BuildingMarker.ShowAll(true);
		GuiMain.ActiveInstance.showMainMenu(true);
		// The slide-back tween starts only while the window is visible, and Deactivate hides the
		// object when the tween ends.
		if (gameObject.activeSelf) {
			HOTween.To(transform, 0.25f, new TweenParms().Prop("localPosition", startPosition, false).OnComplete(Deactivate));		
		}
	}
	
	private void Deactivate() {
		gameObject.SetActive(false);		
	}
	
	
	
	void Awake() {
		ActiveInstance = this;
		
		targetPosition = transform.localPosition;
		startPosition = new Vector3(targetPosition.x, targetPosition.y + 5, targetPosition.z);
		
		titleText.text = StringDB.Get(295);
		subtitleText.text = StringDB.Get(296);
		
	}
	
	
	void OnEnable() {
		closer.OnClick += Close;
		CloseButton.OnClick += Close;
	}
	
	
	void OnDisable() {
		closer.OnClick -= Close;
		CloseButton.OnClick -= Close;
	}
}
