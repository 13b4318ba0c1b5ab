/*
 * Shows the player's name, level, resources, energy and XP in the HUD, and routes the refill
 * buttons to the resource-missing window. Start fills the panel once the network connection is
 * open, and UpdateResources, UpdateXp and UpdateEnergy refresh it later. Each resource counter is
 * compared with its previous target, so the change can be shown in a diff label. The reactor's
 * energy bar is animated by a self-rescheduling tween loop, and interaction can be switched off,
 * which unhooks the refill buttons and hides the payment button.
 */
using Holoville.HOTween;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
	public tk2dTextMesh NameText;
	public tk2dTextMesh LevelText;
	
	public TweenableNumberText CoreText;
	public TweenableNumberText BananaText;
	public TweenableNumberText OxygenText;
	public TweenableNumberText IronText;
	public TweenableNumberText EnergyText;
	public tk2dTextMesh EnergyMax;
	
	public tk2dTextMesh CoreLabel;
	public tk2dTextMesh BananaLabel;
	public tk2dTextMesh OxygenLabel;
	public tk2dTextMesh IronLabel;

	public PaymentButton Paymentbutton;
	
	[Header("Diffs")]
	public tk2dTextMesh CoreDiff;
	public tk2dTextMesh BananaDiff;
	public tk2dTextMesh OxyDiff;
	public tk2dTextMesh IronDiff;
	public tk2dTextMesh XPDiff;
	
	[Header("Gauges")]
	public tk2dUIProgressBar xpGauge;
	public tk2dUIProgressBar energyGauge;
	public tk2dUIProgressBar bananaGauge;
	public tk2dUIProgressBar oxyGauge;
	public tk2dUIProgressBar ironGauge;
	public tk2dClippedSprite energyFiller;

	public Transform LootTargetBanana;
	public Transform LootTargetIron;
	public Transform LootTargetOxygen;
	public Transform LootTargetCrystals;
	
	public Levelup LevelupScreen;
	
	[Header("ResourceFillButtons")]
	public tk2dUIItem EnergyButt;
	public tk2dUIItem BananaButt;
	public tk2dUIItem OxyButt;
	public tk2dUIItem IronButt;
	
	/// <summary>
	/// Static handle to the panel, set in Start rather than Awake, so it stays null until this
	/// object's first Start has run.
	/// </summary>
	private static PlayerStats activeInstance;
	
	/// <summary>
	/// Last level shown on the panel, which UpdateXp compares against to decide whether to open the
	/// level-up screen.
	/// </summary>
	private int currentPlayerLevel;
	
	/// <summary>
	/// Stays false until the first UpdateResources, so the first refresh only fills in the counters
	/// and shows no diff labels.
	/// </summary>
	private bool resourcesInitiated;
	
	/// <summary>
	/// Counts UpdateEnergy calls that found a reactor, and is used with markerUpdateInterval to
	/// limit how often building markers are refreshed.
	/// </summary>
	private int markerUpdateTick;
	
	private bool interactionEnabled = true;
	
	private int markerUpdateInterval = 5;
	
	public static PlayerStats ActiveInstance
	{
		get
		{
			return activeInstance;
		}
	}
	
	public void Setup()
	{
	}
	
	public void SetVisible(bool value)
	{
		gameObject.SetActive(value);
	}
	
	private void Awake()
	{
		// The diff labels start hidden, and UpdateResources and UpdateXp turn them on when a
		// change has to be shown.
		CoreDiff.gameObject.SetActive(false);
		BananaDiff.gameObject.SetActive(false);
		OxyDiff.gameObject.SetActive(false);
		IronDiff.gameObject.SetActive(false);
		
		
		XPDiff.gameObject.SetActive(false);
	}

	private void Start()
	{
		activeInstance = this;
		if (NetworkConnection.IsOpen())
		{
			NameText.text = GameState.Player.DAO.name;
			LevelText.text = GameState.Player.DAO.level.ToString();

			UpdateResources();
			// The level is stored before UpdateXp runs, so the first UpdateXp sees no increase and
			// does not open the level-up screen.
			currentPlayerLevel = GameState.Player.CalculateLevel();
			UpdateXp();
			// Queues a greeting built from string 217, with its [USERNAME] token replaced by the
			// player's name.
			OnscreenMessages.ActiveInstance.Enqueue(StringDB.Get(217).Replace("[USERNAME]", GameState.Player.DAO.name), OnscreenMessages.ActiveInstance.defaultColor, false);
		}
	}

	private void StartEnergyFill()
	{		
		UpdateEnergy();
		// Collapses the clipped energy sprite to zero width before it is tweened back out to full
		// width.
		energyFiller.clipTopRight = new Vector2(0, 1f);
		var target = new Vector2(1, 1);
		float duration = 4;
		Building reactor = GameState.Player.MainReactor;
		if (reactor != null)
		{
			// The fill time shrinks as reactor output grows, with a floor of one second: a
			// production rate of 1850 gives 4 seconds, and 10000 gives 0.74, which is raised to 1.
			duration = Mathf.Max(1, 7400f / reactor.Template.ProductionRate);
		}
		if (reactor != null && reactor.ResourceAmount < reactor.Template.Capacity)
		{
			// When the tween completes, it calls this method again, so the bar keeps refilling for
			// as long as the reactor is below capacity.
			HOTween.To(energyFiller, duration, new TweenParms().Prop ("clipTopRight", target).OnComplete(StartEnergyFill));
		}
		else
		{
			// With no reactor, or a full one, the loop checks again in 5 seconds; Invoke looks the
			// method up by name, so renaming it would end the loop.
			Invoke("StartEnergyFill", 5);
		}
	}	
	
	private void  OnRefillButtClicked (tk2dUIItem obj )
	{
		if (obj == EnergyButt)
			WinResourceMissingNew.ActiveInstance.toggle (Currencies.Energy);
		else if (obj == BananaButt)
			WinResourceMissingNew.ActiveInstance.toggle (Currencies.Banana);
		else if (obj == OxyButt)
			WinResourceMissingNew.ActiveInstance.toggle (Currencies.Oxygen);
		else if (obj == IronButt)
			WinResourceMissingNew.ActiveInstance.toggle (Currencies.Iron);
	}
	
	private void OnEnable()
	{
		if (interactionEnabled) {
			EnergyButt.OnClickUIItem += OnRefillButtClicked;
			BananaButt.OnClickUIItem += OnRefillButtClicked;
			OxyButt.OnClickUIItem += OnRefillButtClicked;
			IronButt.OnClickUIItem += OnRefillButtClicked;
		}
	}
	
	private void OnDisable()
	{
		EnergyButt.OnClickUIItem -= OnRefillButtClicked;
		BananaButt.OnClickUIItem -= OnRefillButtClicked;
		OxyButt.OnClickUIItem -= OnRefillButtClicked;
		IronButt.OnClickUIItem -= OnRefillButtClicked;
	}
	
	public void SetInteractionEnabled(bool value)
	{
		interactionEnabled = value;
		// Unsubscribing first means that calling this twice with true cannot attach the click
		// handler twice.
		OnDisable();
		Paymentbutton.gameObject.SetActive(value);
		if (value && gameObject.activeInHierarchy) { // an inactive panel subscribes in OnEnable when shown
			OnEnable();
		}
		WinSettings.ActiveInstance.SetInteractionEnabled(value);
	}

	public void UpdateResources()
	{
		if (NetworkConnection.IsOpen())
		{
			GameState.UpdatePlayerStorageStates();
			GameState.StorageState playerIron = GameState.CurrentPlayerIron;
			GameState.StorageState playerBanana= GameState.CurrentPlayerBanana;
			GameState.StorageState playerOxygen= GameState.CurrentPlayerOxygen;
			if (resourcesInitiated)
			{
				// Each diff is taken against the counter's current target before SetValue below
				// replaces it. Reversing that order would make every diff zero.
				var ironAmount = playerIron.TotalFill - IronText.TargetAmount;
				var bananaAmount = playerBanana.TotalFill - BananaText.TargetAmount;
				var oxyAmount = playerOxygen.TotalFill - OxygenText.TargetAmount;
				var coreAmount = GameState.Player.DAO.powerCore - CoreText.TargetAmount;
				
				string signage;
				
				if (coreAmount != 0)
				{
					// Only positive values get a sign added, because a negative number already
					// carries its minus: 120 against a target of 100 shows "+20", and 80 shows
					// "-20". A diff of zero leaves the label as it was.
					signage = "+";
					if (coreAmount < 0)
						signage = string.Empty;
					
					CoreDiff.gameObject.SetActive(true);
					CoreDiff.text = signage + coreAmount;
				};
				if (bananaAmount != 0)
				{
					signage = "+";
					if (bananaAmount < 0)
						signage = string.Empty;
					
					BananaDiff.gameObject.SetActive(true);
					BananaDiff.text = signage + bananaAmount;
				};
				if (oxyAmount != 0)
				{
					signage = "+";
					if (oxyAmount < 0)
						signage = string.Empty;
					
					OxyDiff.gameObject.SetActive(true);
					OxyDiff.text = signage + oxyAmount;
				};
				if (ironAmount != 0)
				{
					signage = "+";
					if (ironAmount < 0)
						signage = string.Empty;
					
					IronDiff.gameObject.SetActive(true);
					IronDiff.text = signage + ironAmount;
				};				
			}
			resourcesInitiated = true;
			
			CoreText.SetValue (GameState.Player.DAO.powerCore, true);
			IronText.SetValue(playerIron.TotalFill, true);
			BananaText.SetValue(playerBanana.TotalFill, true);
			OxygenText.SetValue(playerOxygen.TotalFill, true);
			
			// Each gauge shows fill as a fraction of storage capacity; for example, 300 iron in
			// 1200 capacity gives 0.25.
			ironGauge.Value = (float)playerIron.TotalFill / (float)playerIron.TotalCapacity;
			bananaGauge.Value = (float)playerBanana.TotalFill /(float) playerBanana.TotalCapacity;
			oxyGauge.Value = (float)playerOxygen.TotalFill / (float)playerOxygen.TotalCapacity;
			
			BuildingMarker.UpdateAll(false);
		}
	}
	
	public void UpdateXp(int xpAdded = 0)
	{
		int current;
		int target;
		int progress;
		GameState.Player.CalculateLevelProgress(out current, out target, out progress);

		// The bar shows progress within the current level: current 100, target 200 and progress 50
		// give 0.5.
		xpGauge.Value = (float)progress / (float)(target - current);

		int newLevel = GameState.Player.CalculateLevel();
		NameText.text =  GameState.Player.DAO.name;
		LevelText.text = newLevel.ToString();
		
		// The level-up screen opens only when the level rises. The new level is also written back
		// to the player's stored level.
		if (newLevel > currentPlayerLevel)
		{
			LevelupScreen.showLevelup(newLevel);
			GameState.Player.DAO.level = newLevel;		
		}
		currentPlayerLevel = newLevel;
		
		// A gain of zero or less leaves the XP label unchanged.
		if (xpAdded > 0)
		{
			XPDiff.text = "+ " + xpAdded;
			XPDiff.gameObject.SetActive(true);
		}
	}
	
	public void UpdateEnergy()
	{
		Building reactor = GameState.Player.MainReactor;
		if (reactor == null)
			return;
		
		float amount = reactor.ResourceAmount;
		int capacity = GameState.GetPlayerEnergyCapacity();
		
		EnergyText.SetValue((int)amount, false);
		// EnergyText and energyGauge use the same reactor amount, while the capacity used here and
		// shown in EnergyMax comes from GameState rather than the reactor template.
		energyGauge.Value = amount / capacity;

		EnergyMax.text = "max. " + capacity.ToString();
		
		var needsRefill = (amount < capacity);
		// While energy is below capacity, markers are refreshed only on every fifth counted call
		// (ticks 0, 5, 10 and so on).
		if (needsRefill && (markerUpdateTick % markerUpdateInterval == 0))
		{
			BuildingMarker.UpdateAll(false);
		}
		markerUpdateTick++;
	}
}
