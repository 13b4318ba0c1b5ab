/*
 * Holds camera-related scene references, reached through ActiveInstance, which is set to the last
 * awoken instance.
 */
using UnityEngine;


public class StaticStuffTemp : MonoBehaviour {
    [Header("Various")]
    public GameObject MainCam;
    public GameObject CamPitch;
    public GameObject CrossHairPosition;
	public static StaticStuffTemp ActiveInstance=null;
	
	void Awake()
	{
		ActiveInstance = this;
	}
	
}
