/*
 * Each LateUpdate projects followTransform through the main camera to the screen, then into the
 * tk2d camera's world. It then rotates and stretches the sliced sprite to span from that point to
 * this object.
 */
using UnityEngine;

public class MarkObjectLine : MonoBehaviour
{
	public Transform	followTransform;

	public	float	rotOffset;
	
	Camera			camera3d;
	Camera			camera2d;
	tk2dSlicedSprite	sprite;
	
	void Awake(){
		camera3d	=	Camera.main;
		camera2d	=	tk2dCamera.Instance.GetComponent<Camera>();

		sprite		=	gameObject.GetComponent<tk2dSlicedSprite>();
	}

	void LateUpdate(){
		if (followTransform == null)
			return;

		// transform the object screen position to match on the 2d camera
		Vector3		basePos	=	transform.position;
		Vector3		posGUI	=	camera3d.WorldToScreenPoint(new Vector3(followTransform.position.x, followTransform.position.y, followTransform.position.z));
		posGUI				=	camera2d.ScreenToWorldPoint(posGUI);

		// The offset from the projected target to this object, flattened to the screen plane.
		posGUI			=	basePos - posGUI;
		posGUI.z		=	0;

		// calculate the rotation
		float	angle		=	Vector3.Angle(Vector3.right, posGUI);

		// Vector3.Angle is unsigned (0 to 180), so the sign comes from y.
		if (posGUI.y < 0)
			angle		=	-angle;

		sprite.transform.localEulerAngles	=	new Vector3(0, 0, angle);
		
		// length it to the screen position
		float	mag	=	Vector3.Distance(Vector3.zero, posGUI);
		// Width is distance times 100; a 2.5-unit span gives width 250.
		sprite.dimensions	=	new Vector2( mag * 100f, sprite.dimensions.y);
	}
	
	void OnEnable(){
	}
	
	void OnDisable(){

	}

}
