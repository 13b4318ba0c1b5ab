/*
 * PingPong sweeps t from 0 to 1 over pulseInterval seconds and back, which blends the sprite and
 * text between ColorLow and ColorHigh; either target may be left empty.
 */
using UnityEngine;

public class SpritePulser : MonoBehaviour
{
	public float pulseInterval = 1.0f;
	public tk2dBaseSprite PulseSprite;
	public tk2dTextMesh PulseText;

	public Color ColorLow;
	public Color ColorHigh;

	void Update ()
	{
		float t	=	Mathf.PingPong(Time.time / pulseInterval, 1.0f);
		Color tweenCol	=	Color.Lerp(ColorLow, ColorHigh, t);

		if (PulseSprite != null)
			PulseSprite.color	=	tweenCol;
		
		if (PulseText != null)
			PulseText.color	=	tweenCol;
	}
}
