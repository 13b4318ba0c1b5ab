/*
 * Shows a title and the four loot amounts from a LootDAO, writing "0" to every label when no loot
 * is given.
 */
using UnityEngine;

public class LootBox : MonoBehaviour {
	
// Labels
	public tk2dTextMesh title;
	public tk2dTextMesh lootBanana;
	public tk2dTextMesh lootOxy;
	public tk2dTextMesh lootIron;
	public tk2dTextMesh lootCore;
	
	public tk2dSlicedSprite Background;
	
	UnitTemplate unit;

	public void Setup(LootDAO loot) {
		title.text = StringDB.Get(235);
		if(loot != null) {
			lootBanana.text = loot.creditLoot.banana.ToString();
			lootOxy.text = loot.creditLoot.oxygen.ToString();
			lootIron.text = loot.creditLoot.iron.ToString();
			lootCore.text = loot.creditLoot.powerCore.ToString();
		} else {
			lootBanana.text = "0";
			lootOxy.text = "0";
			lootIron.text = "0";
			lootCore.text = "0";
		}
	}
}
