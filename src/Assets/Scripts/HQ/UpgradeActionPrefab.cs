/*
 * A clickable row that offers one resource payment toward an upgrade. setUp stores the currency,
 * amount and description, fills the icon and texts, and applies the done look if asked. While the
 * object is enabled, a click hands this row to the active unit or building level-up window,
 * depending on the flag given to setUp, and then plays that resource's sound. SetEnabled toggles
 * the locked icon and fades the row, and setIsDone switches it to the done look later.
 */
using UnityEngine;

[RequireComponent(typeof(CompoundTk2dFader))]
[RequireComponent(typeof(tk2dUIItem))]
public class UpgradeActionPrefab : MonoBehaviour {

	//object references and setup
	public MultiResourceIcon ResourceIcon;
	public tk2dTextMesh AmountText;
	public tk2dTextMesh DescText;
	public tk2dSlicedSprite Background;
	public tk2dSprite IconActionDone;
	public tk2dSprite IconActionLocked;
	public Color DoneColor;

	//class data
	public bool isDone;
	public Currencies resourceType;
	public int resourceAmount;
	private bool isUnitUpgrade = false;


	void Awake () {
	}

	public void SetEnabled (bool value) {
		IconActionLocked.gameObject.SetActive (!value);
		if (value)
			GetComponent<CompoundTk2dFader>().SetAlpha(1);
		else {
			// A disabled row stays visible at 0.8 alpha rather than disappearing.
			GetComponent<CompoundTk2dFader>().SetAlpha(0.8f);
		}
	}

	private void OnEnable() {
		IconActionLocked.gameObject.SetActive (false);
		// Subscribing here and unsubscribing in OnDisable gives one click handler per enabled
		// period, so a row that is re-enabled does not fire twice.
		GetComponent<tk2dUIItem>().OnClick += addResorceToBuilding;
	}
	
	private void addResorceToBuilding()
	{
		if (isUnitUpgrade) {
			WinLevelupUnit.ActiveInstance.AddResource(this);
		} else { 
			WinLevelupBuilding.ActiveInstance.AddResource(this);
		}
		Soundman.ActiveInstance.playResourceSound(resourceType);
	}
	
	private void OnDisable() {
		GetComponent<tk2dUIItem>().OnClick -= addResorceToBuilding;
	}

	public void setUp(Currencies resourceType, int resourceAmount, bool isDone, string description, bool isUnitUpgrade = false)
	{
		this.isUnitUpgrade = isUnitUpgrade;
		this.isDone = isDone;
		this.resourceType = resourceType;
		this.resourceAmount = resourceAmount;

		ResourceIcon.setUp(resourceType, resourceAmount);
		AmountText.text = resourceAmount.ToString();
		DescText.text = description;
		
		IconActionDone.gameObject.SetActive(isDone);
		// Background is only set to DoneColor and never reset here, so a reused row keeps its
		// earlier done colour.
		if (isDone) {
			Background.color = DoneColor;
		}

	}

	public void setIsDone () {
		Background.color = DoneColor;
		IconActionDone.gameObject.SetActive(true);
		isDone = true;
	}
}
