/*
 * Maps a heat value through HeatGradient to the particle colour and scales the particle transform
 * inversely. Value 0 gives scale 2.2 and value 1 gives 0.2. Start size is the base size times that
 * scale, but never below 160.
 */
using UnityEngine;

public class HeatMapParticle : MonoBehaviour
{
	public		Gradient		HeatGradient;

	public		Color			currentColor;

	ParticleSystem	particles;
	float			particleBaseSize;
	Vector3			pScale	=	Vector3.one;

	void Awake ()
	{
		particles	=	GetComponent<ParticleSystem>();
		particleBaseSize	=	particles.startSize;
	}

	public void SetHeat(float value)
	{
		currentColor	=	HeatGradient.Evaluate(value);
		particles.startColor	=	currentColor;
		particles.transform.localScale	=	Vector3.one * ((1.1f - value) * 2.0f);

		particles.startSize		=	Mathf.Max(160f, particleBaseSize * particles.transform.localScale.x);
	}

	void OnEnable(){
	}

	void OnDisable(){

	}
}
