/*
 * ResourceMonkey shows the single screen monkey that matches a currency: it hides every entry in
 * AllMonkeys, then enables the matching one. ScreenMonkey makes its sprite glitch at random by
 * tinting it, and it adds a CharBreather component on wake.
 */
using System;
using UnityEngine;

public class ResourceMonkey : MonoBehaviour
{
	public		ScreenMonkey		bananaMonkey;
	public		ScreenMonkey		oxyMonkey;
	public		ScreenMonkey		ironMonkey;
	public		ScreenMonkey		energyMonkey;
	public		ScreenMonkey		coreMonkey;

	public		GameObject[]		AllMonkeys;

	public void Setup(Currencies currency)
	{
		// Every entry is hidden first, so only the one enabled below stays visible.
		foreach(GameObject monk in AllMonkeys)
		{
			monk.SetActive(false);
		}

		// A currency not listed here leaves every monkey hidden.
		switch(currency)
		{
			case Currencies.Premium:
				coreMonkey.gameObject.SetActive(true);
			break;
			case Currencies.Iron:
				ironMonkey.gameObject.SetActive(true);
			break;
			case Currencies.Banana:
				bananaMonkey.gameObject.SetActive(true);
			break;
			case Currencies.Oxygen:
				oxyMonkey.gameObject.SetActive(true);
			break;
			case Currencies.Energy:
				energyMonkey.gameObject.SetActive(true);
			break;
		}


	}

	void OnEnable(){

	}

	void OnDisable(){

	}
}






public class ScreenMonkey : MonoBehaviour
{
	private tk2dSprite sprite;
	private float	resetTime;

	public		Color			glitchColor	=	Color.green;

	Vector3		basePosition;

	void Awake ()
	{
		sprite	=	gameObject.GetComponent<tk2dSprite>();
		// The sprite's starting local position, restored whenever the sprite is not glitching.
		basePosition	=	sprite.transform.localPosition;

		gameObject.AddComponent<CharBreather>();
	}
	
	void Update ()
	{
		float a	=	UnityEngine.Random.Range(0f, 1f);

		// Each frame has a 0.5% chance to start a glitch. When one starts after the last has
		// ended, resetTime is set 0 to 0.2 s ahead, and the tint holds until then.
		if (a > 0.995f || Time.time < resetTime)
		{
			sprite.color	=	glitchColor;

			if (Time.time > resetTime)
				resetTime	=	Time.time + UnityEngine.Random.Range(0f, 0.2f);
		}
		else
		{
			// set the monkey back normal
			sprite.color	=	Color.white;
			sprite.transform.localPosition	=	basePosition;
		}
	}

	void OnEnable(){

	}
	
	void OnDisable(){

	}
}
