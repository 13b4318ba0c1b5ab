/*
 * Shows the sprite in PropertyIcons whose index equals the property's numeric value and hides all
 * the others.
 */
using UnityEngine;

public class MultiPropertyIcon : MonoBehaviour {

	public tk2dSprite[] PropertyIcons;
	
	void Awake() {

	}

	void OnEnable() {
		
    }
	
    void OnDisable() {
        
    }
	
	public void setUp(Properties prop) {
		foreach(tk2dSprite s in PropertyIcons) {
			s.gameObject.SetActive(false);
		}
		PropertyIcons[((int)prop)].gameObject.SetActive(true);
	}
}
