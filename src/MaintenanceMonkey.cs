/*
 * Moves a monkey model around a loop of path nodes. OnEnable snaps it to a random node and starts
 * travelToNextNode, whose tween ends in weld; weld pauses three seconds before the next leg. The
 * thruster shows while travelling and the welder while pausing.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MaintenanceMonkey : MonoBehaviour
{
    public Transform[] PathNodes;
    public Transform MonkeyModel;
    public GameObject Thruster;
    public GameObject Welder;
    public float Travelduration = 10f;
    public Vector3 rotax = Vector3.one;
    
    bool isTraveling = false;

    int currentNodeIndex = 0;
    Transform currentNode;

    int targetNodeIndex = 0;
    Transform targetNode;
    Tweener travel;

    void Awake()
    {
    }


    void LateUpdate()
    {
    }//update



    void travelToNextNode()
    {        
        Welder.SetActive(false);
        Thruster.SetActive(true);

        // Wraps to the first node, so with 4 nodes index 3 targets 0; PathNodes must be non-empty.
        targetNodeIndex = (currentNodeIndex + 1) % PathNodes.Length;
        targetNode = PathNodes[targetNodeIndex];

        travel = HOTween.To(MonkeyModel, this.Travelduration,
             new TweenParms()
             .Prop("localPosition", targetNode.localPosition)
             .Prop("localRotation", targetNode.localRotation)
             .Ease( EaseType.EaseInOutQuint )
             .OnComplete(weld)
             );
    }

    void weld()
    {
        currentNodeIndex = targetNodeIndex;
        Welder.SetActive(true);
        Thruster.SetActive(false);

        this.Invoke("travelToNextNode", 3f);
    }

    void OnEnable()
    {
        currentNodeIndex = UnityEngine.Random.Range(0, PathNodes.Length);
        this.currentNode = PathNodes[this.currentNodeIndex];

        MonkeyModel.transform.localPosition = currentNode.localPosition;
        MonkeyModel.transform.localRotation = currentNode.localRotation;

        travelToNextNode();
    }//OnEnable
    
    void OnDisable()
    {
        // Killing the tween and the pending invoke keeps a disabled monkey from continuing and
        // lets OnEnable start a single fresh loop.
        if (travel != null) travel.Kill();
        CancelInvoke("travelToNextNode");
    }//ondisable
    
}//class
