/*
 * Whenever this object is disabled, spawns a pooled BehemothImpact at its world position.
 */
using UnityEngine;

public class BehemothImpactTrigger: MonoBehaviour
{
    
    void OnDisable()
    {
        Debug.Log("### on diss able");
        BehemothImpact.Create(this.gameObject.transform.position);
    }//ondisable
    
    
}//class
