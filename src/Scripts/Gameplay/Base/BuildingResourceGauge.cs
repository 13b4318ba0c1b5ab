using UnityEngine;

public class BuildingResourceGauge : MonoBehaviour
{
	public float minScale;
	public float maxScale;
	
	public GameObject Gauge;
	public bool IsMoveGauge;
	public float yMin;
	public float yMmax = 1;
	
	public void UpdateGauge(float value)
	{
		if(IsMoveGauge == false)
		{
			float scale = Mathf.Min(maxScale, (minScale + (maxScale - minScale) * value));
			
			Gauge.transform.localScale = new Vector3(1, scale, 1);
		}
		else
		{
			var yValue = yMin + (yMmax - yMin) * value;
			
			Gauge.transform.localPosition = new Vector3(
				Gauge.transform.localPosition.x,
				yValue,
				Gauge.transform.localPosition.z
				);
		}
		
	}
	
}
