/*
 * A tutorial marker that can be shown either parented under a GUI transform at a local offset and
 * scale, or tracking a 3D object through its Follow3dObject component. Both show paths reactivate
 * the object, reset the sprite to the colour captured in Awake, and turn on the background blocker
 * and the visuals' collider. Hiding moves the marker back under the central GUI parent and
 * deactivates it.
 */
using UnityEngine;

public class TutorialClickPoint : MonoBehaviour {
	
	public GameObject            visuals;
	public GameObject            blocker;
	private Follow3dObject              follower;
	public tk2dSprite turningSprite;
	private Color spriteColor;
	private Camera                      camera2d;
	
	void Awake(){
        follower = GetComponent<Follow3dObject>();
		// Caches the sprite colour at startup so every show call can restore it.
		spriteColor=turningSprite.color;
		Debug.Log("THE AWAKENING");
	}

    void OnEnable()
    {
    }

    public void setBlocking(bool blockBackground, bool enableTrigger = true)
    {
        blocker.SetActive(blockBackground);
        visuals.GetComponent<BoxCollider>().enabled = enableTrigger;
    }

public void showOnGuiObject(Transform parent,float scale = 1f,float offsetX = 0,float offsetY = 0){
	  gameObject.SetActive(true);
	  turningSprite.color=spriteColor;
      setBlocking( true, true );
      transform.parent = parent;
      // Clearing the follow target leaves placement to the new parent and the offset set below.
      follower.target = null;
      transform.localPosition = new Vector3( offsetX, offsetY, 0 );
      visuals.gameObject.SetActive( true );
      transform.localScale = new Vector3(scale,scale,1f);
	}

public void showOn3dObject(Transform parent,float scale=1f){
	  gameObject.SetActive(true);
	  turningSprite.color=spriteColor;
      setBlocking( true, true );
      follower.target = parent.gameObject;
      visuals.gameObject.SetActive( true );
	}
	
public void hide(){
	    // Reparents before deactivating so the marker is not left under whatever GUI object it was
	    // last shown on.
	    gameObject.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiCenter;
	  gameObject.SetActive(false);
      visuals.gameObject.SetActive( false );
  }
	
}//EOC
