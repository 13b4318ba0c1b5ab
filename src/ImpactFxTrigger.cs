/*
 * On disable, instantiates Effect at this object's world position and destroys that copy after
 * LifeTime seconds, without pooling.
 */
using System;
using UnityEngine;

public class ImpactFxTrigger: MonoBehaviour
{
    
    public GameObject Effect;
    public float LifeTime = 2f;

    void OnDisable()
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate( Effect );
        go.transform.position = this.gameObject.transform.position;
        UnityEngine.Object.Destroy(go, LifeTime);
    }//ondisable
    
}//class
