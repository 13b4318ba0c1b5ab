/*
 * Writes the inspector tint color, rim color and rim power into this renderer's material each time
 * the component is enabled.
 */
using UnityEngine;

public class RimTinter : MonoBehaviour
{
	public Color RimColor = Color.red;
	public Color TintColor = Color.red;

	[Range(1,8)]
	public int RimPower = 1;
	
	void Start () {
	}
	
	void OnEnable()
	{
		Renderer renderer = GetComponent<Renderer>();
		renderer.material.SetColor("_ColorTint", TintColor);
		renderer.material.SetColor("_RimColor", RimColor);
		renderer.material.SetInt("_RimPower", RimPower);
	}
	
	void OnDisable()
	{
	}
}
