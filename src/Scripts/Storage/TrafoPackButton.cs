/*
 * Sends a click on its tk2dUIItem to WinTrafo.ActiveInstance.BuyTrafoPack with the pack id from
 * Setup (1 by default), subscribing on enable and unsubscribing on disable.
 */
using UnityEngine;

public class TrafoPackButton : MonoBehaviour 
{
	public tk2dTextMesh CoreCost;
	public tk2dTextMesh ContentDesc;
	public tk2dTextMesh Discount;
	
	private tk2dUIItem butt;
	private int packId = 1;

	void Awake()
	{
		butt = GetComponent<tk2dUIItem>();		
	}

	void OnEnable()
	{
		butt.OnClick += buyPack;
	}
	void OnDisable()
	{
		butt.OnClick -= buyPack;
	}
	
	public void Setup(int packId)
	{
		this.packId = packId;
	}

	void buyPack()
	{
		WinTrafo.ActiveInstance.BuyTrafoPack(packId);
	}
}
