/*
 * Every enable hides all objects and shows one chosen at random; an empty array makes the index
 * access throw.
 */
using UnityEngine;

public class RandomGameObjectDisplay : MonoBehaviour
{
	public	GameObject[]	objects;

	void OnEnable(){
		foreach(GameObject g in objects)
			g.SetActive(false);

		int i	=	UnityEngine.Random.Range(0, objects.Length);
		objects[i].SetActive(true);
	}

	void OnDisable(){

	}
}
