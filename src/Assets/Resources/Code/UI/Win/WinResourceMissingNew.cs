/*
 * Popup that checks whether the player has enough of a resource and, if not, offers to buy the
 * shortfall with jewels (powerCore), or offers a storage upgrade when the amount exceeds capacity.
 * checkResource is the entry point: it resets the action button, returns true when the stock
 * suffices, and otherwise sets up the slider, texts and colors and shows the window.
 * updateSliderValue turns the slider position into fillDesired and its jewel cost, and buyResource
 * sends the purchase. On a successful reply the window hides and runs ExecuteConfirmCallback,
 * which callers set after checkResource returns. In storage-fill mode, opened by toggle, the
 * slider picks any amount up to full storage instead of covering a shortfall.
 */
using UnityEngine;
using Holoville.HOTween;

public class WinResourceMissingNew : MonoBehaviour {
	
	private static WinResourceMissingNew activeInstance = null;
	
	/// <summary>
	/// Created on first access from the prefab, placed under the center GUI parent and kept
	/// inactive until shown.
	/// </summary>
	public static WinResourceMissingNew ActiveInstance { 
		get {
			if (activeInstance == null) {
				activeInstance = Instantiate(PrefabLibrary.ActiveInstance.WinResourceMissingNew) as WinResourceMissingNew;
				   activeInstance.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiCenter;
				   activeInstance.gameObject.SetActive(false);
			}
			
			return activeInstance;
		}
	}
	
	public tk2dTextMesh Headline;
	public tk2dTextMesh Subtitle;
	public tk2dTextMesh Description;
	public tk2dUIItem CloseButton;
	public tk2dUIItem BgMuter;
	
	public tk2dUIItem ActionButton;	
	public tk2dSlicedSprite ActionButtonBg;
	public tk2dSlicedSprite ThumbBg;
	public tk2dTextMesh ActionLabel;
	
	public tk2dTextMesh CapacityText;
	
	public tk2dTextMesh DiffLeft;
	public tk2dTextMesh DiffRight;
	
	public ResourceMonkey Monkey;
	
	public MultiResourceIcon ResIcon;
	public MultiResourceIcon SliderResIcon;
	public tk2dUIScrollbar FillBar;
	public tk2dUIProgressBar BaseFillBar;
	public tk2dUIProgressBar AddFillBar;
	
	
	Currencies currency;
	int fillrest;
	int fillmax;
	int fillDesired;
	int coreCost;
	
	Vector3 tweenStartPos;
	Vector3 tweenTargetPos;
	
	/// <summary>
	/// Runs after a successful purchase; every checkResource call clears it.
	/// </summary>
	public System.Action ExecuteConfirmCallback;
	
	/// <summary>
	/// Set by each checkResource call and read by updateSliderValue to choose how the slider maps
	/// to an amount.
	/// </summary>
	bool StorageFillFullMode = false;
	
	void Awake() {
		activeInstance = this;
		
		tweenTargetPos = Vector3.zero;
		tweenStartPos = tweenTargetPos;
		
		// The start position lies 8 units right of the target, so show slides the window in from
		// there.
		tweenStartPos.x +=8;
		
		transform.localPosition = tweenStartPos;
	}
	
	
	public void show() {
		
		// everything is stage based only..
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiCenter;
		transform.localPosition = tweenStartPos;
		
		gameObject.SetActive(true);
		HOTween.To(transform, 0.4f, new TweenParms().Prop("localPosition", tweenTargetPos, false).Ease(EaseType.EaseOutBack));
		
		gameObject.SetActive(true);
	}
	
	public void hide() {	
		setInactive();
	}
	
	public void setInactive() {
		gameObject.SetActive(false);
	}
	
	public void toggle(Currencies currency) {
		if (gameObject.activeSelf) {
			hide();
		} else {
			show();
			FillBar.gameObject.SetActive(true);

			// When checkResource returns true, the slider is pushed to full; with storage already
			// full it returns false and shows the storage upgrade offer instead.
			bool proceed = checkResource(currency, 0, true);
			if (proceed) {
				FillBar.Value = 1.0f;
			}
		}
	}
	
	public bool checkResource(Currencies currency, int amount, bool storageFillFullMode = false) {
		ExecuteConfirmCallback = null;
		ActionButton.OnClick -= buyResource; // a window still open keeps its handler from the last check
		ActionButton.OnClick -= upgradeStorage;
		
		if (storageFillFullMode) {
			Headline.text = StringDB.Get(299);
			Subtitle.text = StringDB.Get(300).Replace("[RESOURCE]",StringDB.getStringForResource(currency));
		} else {
			Headline.text = StringDB.Get(121);
			Subtitle.text = StringDB.Get(122).Replace("[RESOURCE]",StringDB.getStringForResource(currency));
		}
		this.currency = currency;
		
		StorageFillFullMode = storageFillFullMode;
		
		// Jewels have no storage or slider: a shortage opens the payment window and returns false.
		if (currency == Currencies.Premium) {
			// jewels check is simple
			if (amount > GameState.Player.DAO.powerCore) {
				PlayerStats.ActiveInstance.Paymentbutton.TogglePaymentWindow();
				hide();
				return false;
			} else return true;
		}
		GameState.StorageState storage = GameState.GetStorageValues(currency);
		// Storage-fill mode skips this early return, so for storable currencies it always shows
		// either the slider or the upgrade offer.
		if ((storage.TotalFill >= amount) &&!storageFillFullMode) {
			// resource is not missing
			return true;
		} else {
			// resource is missing
			
			if (amount > storage.TotalCapacity) {
				// weee need an upgrade first
				
				sayLevelupStorage( currency, storage.TotalCapacity );
				
				return false;
			}
			
			if (storageFillFullMode && storage.TotalFill >= storage.TotalCapacity) {
				sayLevelupStorage( currency, storage.TotalCapacity );				
				return false;
			}
			
			// The minimum starts at the current fill fraction; for example, 300 of 1000 gives 0.3.
			FillBar.minValue = (float)(storage.TotalFill) / (float)(storage.TotalCapacity);
			
			BaseFillBar.Value = FillBar.minValue;
			
			// fillrest is the shortfall; for example, 500 needed with 300 held gives 200. In
			// storage-fill mode amount is 0, so fillrest is the negative of the current fill.
			fillrest = amount - storage.TotalFill;
			fillDesired = fillrest;
			
			fillmax = storage.TotalCapacity;
		
			if (currency == Currencies.Banana) {
				Description.text = StringDB.Get(123);
			}
			else if (currency == Currencies.Iron) { 
				Description.text = StringDB.Get(124);
			}
			else if (currency == Currencies.Oxygen) {
				Description.text = StringDB.Get(125);
			}
			else if (currency == Currencies.Energy) {
				Description.text = StringDB.Get(126);
			}
			else {
				Description.text = "currency miss description not available";
			}
			
            if (storageFillFullMode) {
            	Description.text = StringDB.Get(301);
            }
			
			
			
			show();
			
			FillBar.gameObject.SetActive(true);
			// The slider starts at current fill plus shortfall, e.g. (300 + 200) / 1000 = 0.5.
			// Outside storage-fill mode this also becomes the minimum, so the player can buy more
			// than needed but never less.
			FillBar.Value = (float)(storage.TotalFill + fillDesired) /  (float)(storage.TotalCapacity);
			 
			if (!storageFillFullMode)
				FillBar.minValue = FillBar.Value;
			
			CapacityText.gameObject.SetActive(false);
		
			SliderResIcon.setUp(currency);
			ResIcon.setUp(currency);
			
			CapacityText.text = StringDB.Get(251).Replace("[AMOUNT]",fillrest.ToString());
			CapacityText.color = ResIcon.ResourceColor;
			
			AddFillBar.slicedSpriteBar.color = ResIcon.DimResourceColor;
			DiffLeft.color = DiffRight.color = ResIcon.ResourceColor;
			ThumbBg.color = ResIcon.DimResourceColor;
			
			// ResIcon switches to jewels here so the button takes the jewel color, which is why
			// the resource colors are read before this line.
			ResIcon.setUp(Currencies.Premium);
			coreCost = GameState.GetPremiumCost(currency, fillDesired);
			
			ActionButtonBg.color = ResIcon.ResourceColor; 
			ActionLabel.color = ResIcon.ResourceColor;
			
			ActionButton.OnClick += buyResource;
	
			Monkey.Setup(currency);
			Soundman.ActiveInstance.PlayMonkeyBark();
			
			updateSliderValue();
			
			// Returns false in the normal case, so the caller waits for ExecuteConfirmCallback;
			// returns true in storage-fill mode.
			return storageFillFullMode;
		}
	}
	
	
	
	/// <summary>
	/// In normal mode, fillDesired is the shortfall plus whatever the slider adds above its
	/// minimum: with minimum 0.5, value 0.6, capacity 1000 and shortfall 200, it gives 100 + 200 =
	/// 300. In storage-fill mode, it is the slider's distance above the current fill, rounded up
	/// and never below zero.
	/// </summary>
	public void updateSliderValue() {
		
		AddFillBar.Value = FillBar.Value;
		
		if (!StorageFillFullMode)
			fillDesired = Mathf.Max(fillrest, Mathf.RoundToInt((FillBar.Value - FillBar.minValue) * fillmax) + fillrest); // either required missing till full, or slider
		else
		  	fillDesired = Mathf.Max(0, Mathf.CeilToInt((FillBar.Value - FillBar.minValue) * fillmax)); // only take way it is, be it missing or overflow
		
		
		coreCost = GameState.GetPremiumCost(currency, fillDesired);
	
		DiffRight.text = DiffLeft.text = "+" + fillDesired;
		
		// The "+amount" label shows left of the thumb past the midpoint and right of it otherwise.
		DiffLeft.gameObject.SetActive(FillBar.Value > 0.5f);
		DiffRight.gameObject.SetActive(!DiffLeft.gameObject.activeSelf);
	
		// The buy button is hidden when there is nothing to pay for.
		ActionButton.gameObject.SetActive(coreCost > 0);
		
		ActionLabel.text = StringDB.Get(252).Replace("[COST]", coreCost.ToString()).Replace("[AMOUNT]", fillDesired.ToString()).Replace("[RESOURCE]", StringDB.getStringForResource(currency));
			
	}
	
	
	/// <summary>
	/// Offers a storage upgrade instead of a purchase, hiding the slider and showing the current
	/// maximum.
	/// </summary>
	private void sayLevelupStorage(Currencies currency, int currentMaxAmount) {
		Monkey.Setup(currency);
		Soundman.ActiveInstance.PlayMonkeyBark();
		
		Description.text = StringDB.Get(253);
		Subtitle.text = StringDB.Get(122).Replace("[RESOURCE]",StringDB.getStringForResource(currency));
		
		ResIcon.setUp(currency);
		
		ActionButtonBg.color = ResIcon.ResourceColor; 
		ActionLabel.color = ResIcon.ResourceColor;
		
		ActionLabel.text = StringDB.Get(254);
		
		CapacityText.text = StringDB.Get(255).Replace("[AMOUNT]", currentMaxAmount.ToString());
		CapacityText.color = ResIcon.ResourceColor;
		
		FillBar.gameObject.SetActive(false);
		CapacityText.gameObject.SetActive(true);
		
		
		// The next checkResource call or disabling the window removes this handler again.
		ActionButton.OnClick += upgradeStorage;
		
		show();
	}
	
	void upgradeStorage() {
		hide();
		BuildingUtil.UpgradeStorageRemote(currency);
	}
	
	void showLevelupWin() {
		
		HourGlass.ActiveInstance.Activate(false);
		BuildingContext.ActiveInstance.LevelupButton.SimulateClick();
	}
	
	
	void onCloseButtonClicked() {
		hide();
	}
	
	
	void buyResource() {
		// The cost is checked locally before any request; with too few jewels, the payment window
		// opens instead.
		if (coreCost > GameState.Player.DAO.powerCore) {
			Message.show(StringDB.Get(223), Message.AlertColor);  
			
			PlayerStats.ActiveInstance.Paymentbutton.TogglePaymentWindow();
		
			hide();
		} else {
			
			Soundman.ActiveInstance.playResourceSound(currency);
			
			HourGlass.ActiveInstance.Activate(true);
		
			
			// Registered without a parameter object; the callback deregisters itself.
			CommandProcessor.RegisterCallback(typeof(ClientCmdBuyResourceResp),ResourceBuyCallback, null);
			
		
			ServerCmdBuyResource cmd = new ServerCmdBuyResource( (int)currency, fillDesired);
			ServerQueue.PushToServer(cmd);
			
		
		}
	}
	
	void ResourceBuyCallback(BaseClientCmd command, UnityEngine.Object parameter) {
	
		HourGlass.ActiveInstance.Activate(false);
		
		CommandProcessor.DeregisterCallback(typeof(ClientCmdBuyResourceResp),this.ResourceBuyCallback);
		
		ClientCmdBuyResourceResp cmd = (ClientCmdBuyResourceResp) command;
	
		
		// Hidden before the result is checked, so a failed purchase simply closes the window.
		hide();
		
		// The success path runs only when ErrorCode is -1; it updates buildings and jewels and
		// then runs the confirm callback.
		if (cmd.ErrorCode == -1) {
		
			if (cmd.buildings != null)
				GameState.UpdatePlayerBuildings(cmd.buildings);
			
			GameState.Player.DAO.powerCore -= cmd.cost;
			
			PlayerStats.ActiveInstance.UpdateResources();
			
			if (ExecuteConfirmCallback != null) {
				ExecuteConfirmCallback();
			}
		}
		
	}
	
	 
	
	void OnEnable() {
		CloseButton.OnClick += onCloseButtonClicked;	
		BgMuter.OnClick += onCloseButtonClicked;
	}
	
	void OnDisable() {
		CloseButton.OnClick -= onCloseButtonClicked;	
		BgMuter.OnClick -= onCloseButtonClicked;
		
		// Disabling also removes the action button handlers, so the next showing has none bound
		// until checkResource or sayLevelupStorage adds one.
		ActionButton.OnClick -= buyResource;
		ActionButton.OnClick -= upgradeStorage;
	}
	
}
