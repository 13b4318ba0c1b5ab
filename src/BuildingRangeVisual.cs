/*
 * Scales a range sprite to a building's buffed range and colours it for shield emitters, with
 * SetVisible toggling the sprite.
 */
using System;
using UnityEngine;

public class BuildingRangeVisual : MonoBehaviour
{
    
    public tk2dSprite Range;
    public Color ATK;
    public Color DEF;
    
    public void SetVisible(bool value)
    {
        Range.gameObject.SetActive(value);
    }//SetVisible

    public void UpdateSize(Building building)
    {
        // Base range times one plus the crystal buff: Range 10 with buff 0.5 gives scale 15.
        float range = building.Template.Range + building.Template.Range * building.GetCrystalBuffValue(Properties.Range);
        this.Range.transform.localScale = new Vector3(range, range, range);
        if (building.Template.TypeID == BuildingTypes.ShieldEmitter)
        {
            this.Range.color = DEF;
        }
    }//UpdateSize
    
    void OnEnable()
    {
    }//onenable
    
}//class
