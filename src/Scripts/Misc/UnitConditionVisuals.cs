/*
 * Shows the damage visuals only below half health, and switches every trail or engine object on or
 * off together; a null array is skipped.
 */
using UnityEngine;

public class UnitConditionVisuals : MonoBehaviour
{

	public GameObject Visuals;
    public GameObject[] Engines;
    public GameObject[] Trails;

    public Unit unit { get; set; }

	public void UpdateCondition(float hpPercentage)
	{
		// At 0.49 the visuals are shown; at exactly 0.5 they are hidden.
		Visuals.SetActive(hpPercentage < 0.5f);
	}

    public void switchOnTrails(bool value)
    {
        if (Trails != null)
        {
            foreach (GameObject go in Trails)
            {
                go.SetActive(value);
            }
        }
    }
    public void SwitchOnEngines(bool value)
    {
        if (Engines != null)
        {
            foreach (GameObject go in Engines)
            {
                go.SetActive(value);
            }
        }
    }
}
