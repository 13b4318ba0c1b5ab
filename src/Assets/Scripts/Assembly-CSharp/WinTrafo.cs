/*
 * Shows a building's info window and lets the player buy a pack with premium currency. create
 * instantiates the prefab, stores it as the static ActiveInstance and calls Setup, which parents
 * it to the bottom-right GUI and fills its text. BuyTrafoPack checks the balance, registers
 * OnTrafoTimeGet, shows the hourglass and sends the request. On a successful reply OnTrafoTimeGet
 * deducts the cost, stores the returned end time and starts buffs for the building kept by Setup.
 */
using System;
using UnityEngine;

public class WinTrafo : MonoBehaviour
{
    public LevelAndNameCombo LNC;
    public tk2dTextMesh Description;
    public tk2dTextMesh Subtitle;
	
	public tk2dUIItem CloseButton;
	
    public static WinTrafo ActiveInstance { get; private set; }

	Building building;
	/// <summary>
	/// Checked against the premium balance before the request, but only taken from powerCore once
	/// the server reports success.
	/// </summary>
	private const int cost = 800;
	
	private void Awake()
	{

	}
	
	public void show()
	{
		gameObject.SetActive(true);
        BuildingMarker.ShowAll(false);
	}
	
	public void hide()
	{
		gameObject.SetActive(false);
        BuildingMarker.ShowAll(true);
	}
	
	public void BuyTrafoPack(int packId)
	{
		if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Premium, cost, false))
			return;
		
		// OnTrafoTimeGet removes this registration itself when the reply arrives.
		CommandProcessor.RegisterCallback(typeof(ClientCmdTrafoBuyResp), OnTrafoTimeGet);
		HourGlass.ActiveInstance.Activate();
		ServerQueue.PushToServer(new ServerCmdTrafoBuy(packId));
	}
	
	private void OnTrafoTimeGet(BaseClientCmd command, UnityEngine.Object parameter)
	{
		HourGlass.ActiveInstance.Activate(false);
		CommandProcessor.DeregisterCallback(typeof(ClientCmdTrafoBuyResp), OnTrafoTimeGet);
		ClientCmdTrafoBuyResp resp = (ClientCmdTrafoBuyResp)command;
		
		// No error (-1 means OK)
		if(resp.ErrorCode == -1)
		{
			Debug.Log("##### respi " + resp.trafo_end);
			GameState.Player.DAO.powerCore -= cost;
			GameState.Player.DAO.trafo_end = resp.trafo_end;
			// Relies on the building stored by Setup, so Setup must run before a purchase
			// completes.
			GameState.Player.StartGlobalBuffs(building);
			PlayerStats.ActiveInstance.UpdateResources();
		}
		else
		{ //any transform error is bad
			Debug.LogError("ERROR " + resp.ErrorCode);
		}
	}
	
	public void Setup(Building selection)
	{
		building = selection;
		
		transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
		transform.localPosition = Vector3.zero;

		LNC.Setup(building.Template.Level, selection.Template.Name);
		Description.text = selection.Template.Description;
		Subtitle.text = StringDB.Get(371);
	}


	public static WinTrafo create(Building selection) {
		ActiveInstance = (WinTrafo)UnityEngine.Object.Instantiate(PrefabLibrary.ActiveInstance.WinTrafo);

		ActiveInstance.Setup(selection);

		return ActiveInstance;
	}
	
	void onCloseButtonClicked()
	{
		hide();
		BuildingContext.ActiveInstance.collapseTitlebar();
	}
	
	/// <summary>
	/// The handler is attached only while the window is enabled, so toggling it with show and hide
	/// never subscribes it twice.
	/// </summary>
	void OnEnable()
    {
		CloseButton.OnClick += onCloseButtonClicked;
	}

	void OnDisable()
	{
		CloseButton.OnClick -= onCloseButtonClicked;
	}
}
