/*
 * Launches a unit view in an arc from near the camera to a target. LaunchUnit plays the launch
 * sound and a flare, places and orients the view, sets up its UnitLaunchArc and tweens the arc's
 * DistanceToTarget to zero.
 */
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UnitLauncher: MonoBehaviour
{
    void Start()
    {    
	}

    void initialize()
    {
    }//init
     
    public static void LaunchUnit(GameObject view, Vector3 targetPosition, float timeTotarget, float arcAngle = 45f, float yOffset = 20, bool useTargetAsReference = false)
    {
        //-> play unitlaunch sound
        Soundman.ActiveInstance.LaunchUnit();
        //-> flare


        JJAbramsFlare.Create(view);


        //set posiition near camera
        Vector3 camPos = Camera.main.transform.position;
        
        //look away from camera
        Vector3 viewRotation = new Vector3(0, Camera.main.GetComponent<DistanceCamera>().Yaw, 0f);
        
        // Starts the unit yOffset units below the camera, facing the camera's yaw.
        camPos.y -= yOffset;
        view.transform.position = camPos;
        view.SetActive(true);
        view.transform.localEulerAngles = viewRotation;


        UnitLaunchArc arc = view.GetComponent<UnitLaunchArc>();
        if (arc == null)
        {
            // Added only on the first launch; later launches reuse the same component.
            arc = view.AddComponent<UnitLaunchArc>();
        }//if arc==null

        Vector3 basePos = BasesManager.CurrentHomeBase.BasePosition.position;
        if (useTargetAsReference)
        {
            // With useTargetAsReference, the arc's reference point is targetPosition itself
            // instead of targetPosition offset by the home base position.
            basePos = Vector3.zero;
        }
        arc.Initialize(view.transform.localPosition, targetPosition, arcAngle, targetPosition + basePos);


        //-> start hotween animation
        HOTween.To(arc, timeTotarget,
            new TweenParms()
            .Prop("DistanceToTarget", 0)
            .Ease(EaseType.EaseInCubic)
            );
    }//LaunchUnit

	void OnEnable()
	{
		
	}//onenable

	void OnDisable()
	{
		
	}//ondisable
	
    
}//class
