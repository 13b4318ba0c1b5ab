/*
 * Idle breathing wobble: each frame the y scale gains what the x scale loses, with a random phase
 * per instance.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSprite))]
public class CharBreather : MonoBehaviour {
	
	private tk2dSprite CharSprite;
	private Vector3 baseScale;
	private Vector3 breatheScale;
	private float offset;

	void Awake () {
		CharSprite = GetComponent<tk2dSprite> ();
		baseScale = breatheScale = CharSprite.scale;
		offset = Random.Range (0f,1f);
	}

	void Update () {
		// PingPong over one second runs 0 to 1, so the factor ranges from -0.007 to 0.003.
		float breatheFactor = (Mathf.PingPong((Time.time+offset)*1f,1)-0.7f)*0.01f;
		breatheScale.y = baseScale.y + breatheFactor;
		breatheScale.x = baseScale.x - breatheFactor;
		CharSprite.scale = breatheScale;
	}
}
