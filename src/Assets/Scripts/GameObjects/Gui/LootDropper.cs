/*
 * Keeps the most recently awakened instance as a static accessor. Each drop takes a LootDrop from
 * ResourceDrop's cache and passes that drop to its own setup method.
 */
using UnityEngine;

public class LootDropper : MonoBehaviour
{

	static LootDropper		activeInstance;
	
	public static LootDropper ActiveInstance{
		get{
			return activeInstance;
		}
	}
	
	public LootDrop			ResourceDrop;
	
	
	void Awake(){
		activeInstance	=	this;
	}
	
	public void DropLoot(int currencyType, int amount, int chunks=1){
		LootDrop drop=ResourceDrop.getFromCache();
		drop.Setup(drop,currencyType, amount,chunks);
	}
	
	public void DropCrystalLoot(Crystal crystal){
		LootDrop drop=ResourceDrop.getFromCache();
		drop.SetupCrystal(drop,crystal);
	}
}
