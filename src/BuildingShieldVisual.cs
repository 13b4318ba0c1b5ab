/*
 * Draws a building's shield. UpdateSize scales the sphere to the buffed range, and ShowImpact
 * flashes the sphere for 0.15 s while placing a pooled impact visual that faces the hit direction.
 * The impact pool is static, so its visuals are shared by every shield and reparented to whichever
 * one shows the next hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingShieldVisual : MonoBehaviour
{
    private const float SphereBaseSize = 100f;

	private class ImpactVisual
	{
		public GameObject Visual;
        public float SpawnTime;
	}//ImpactVisual

    private const float VisualDisplayTime = 1.0f;
    public GameObject ShieldBall;
    public GameObject ImpactPrefab;

    static List<ImpactVisual> impactCache = new List<ImpactVisual>();

    public void UpdateSize(Building building)
    {
        float range = building.Template.Range + building.Template.Range * building.GetCrystalBuffValue(Properties.Range);
        // The sphere counts as SphereBaseSize across at scale one, so range 50 gives a diameter of
        // 100 and a factor of 1.
        float sizeFactor = range * 2 / SphereBaseSize;

        ShieldBall.transform.localScale = new Vector3(sizeFactor, sizeFactor, sizeFactor);
        // New impact instances copy this scale when they are instantiated.
        ImpactPrefab.transform.localScale = ShieldBall.transform.localScale;
    }//UpdateSize

    public void SetVisible(bool value)
    {
        ShieldBall.SetActive(value);
    }

    ImpactVisual GetImpactFromCache()
    {
        ImpactVisual result = null;
        foreach (ImpactVisual impactVisual in impactCache)
        {
            if (Time.time - impactVisual.SpawnTime > VisualDisplayTime)
            {
                impactVisual.SpawnTime = Time.time;
                result = impactVisual;
            }//if time is up
        }//foreach impactVisual

        if (result == null)
        {
            result = new ImpactVisual();
            impactCache.Add(result);
        }//if no impact was available

        result.SpawnTime = Time.time;
        if (result.Visual == null)
        {
            result.Visual = UnityEngine.Object.Instantiate(this.ImpactPrefab) as GameObject;
        }

        result.Visual.transform.parent = this.transform;
        result.Visual.transform.localPosition = Vector3.zero;


        return result;
    }//GetImpactFromCache

    public void ShowImpact(Vector3 direction)
    {
        ImpactVisual visual = GetImpactFromCache();

        visual.Visual.SetActive(false);
        visual.Visual.transform.forward = direction;
        visual.Visual.SetActive(true);
		
		this.ShieldBall.SetActive(true);
		// CancelInvoke drops the pending hide, so rapid hits keep the sphere up until 0.15 s after
		// the latest one.
		CancelInvoke();
		Invoke("hideBall", 0.15f);
    }//ShowImpact

	void hideBall()
	{
		this.ShieldBall.SetActive(false);
	}
	
}//class
