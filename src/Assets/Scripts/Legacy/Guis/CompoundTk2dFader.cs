/*
 * Fades every tk2d sprite and text mesh under an object in or out together, optionally on enable,
 * and deactivates the object at the end of a fade out. setupColors records each child's starting
 * color, and those colors act as ceilings: fades and SetAlpha never raise a child past its
 * recorded alpha. Enable-time fades wait until Start has run, unless alwaysInitColors is set.
 * FadeSequence runs as a named coroutine, and starting a new fade stops any fade already running.
 */
using UnityEngine;
using System.Collections;

public class CompoundTk2dFader : MonoBehaviour {

    public float fadeTime = 0.5f;
    public float fadeDelay=0f;
    public bool fadeInOnStart=false;
    public bool fadeOutOnStart=false;
    public float AutofadeOutDelay=-1f;

    private bool logInitialFadeSequence=false;

    private float CurrentAlpha=0.99f;

    Color colorStart;
    Color colorEnd;
    tk2dBaseSprite[] sprites;
    tk2dTextMesh[] texts;

    Color[] spritecolors;
    Color[] textscolors;

    float maxAlpha=0f;

    bool inited=false;

    public bool alwaysInitColors = false;
    
    void Awake () {
	
	}
	
    void setupColors()
    {
        sprites = transform.gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
        spritecolors = new Color[sprites.Length];
        int i = 0;
        foreach (tk2dBaseSprite s in sprites)
        {
            spritecolors[i] = s.color;
            i++;

            // maxAlpha is never reset, so it keeps the highest alpha seen over every call, and
            // fades start from it.
            maxAlpha = Mathf.Max(maxAlpha, s.color.a);

        }
        texts = transform.gameObject.GetComponentsInChildren<tk2dTextMesh>(true);
        textscolors = new Color[texts.Length];
        i = 0;
        foreach (tk2dTextMesh t in texts)
        {
            textscolors[i] = t.color;
            i++;
            maxAlpha = Mathf.Max(maxAlpha, t.color.a);
        }
    }

	void Start () {
        inited = true;
        // OnEnable returned early before Start, so calling it here runs the enable-time fades once
        // the object is fully set up.
        OnEnable();
	}

	void OnEnable () {
        if(!inited && !alwaysInitColors) return;

        if(sprites == null || alwaysInitColors)
        {
            setupColors();
        }
        
        if(fadeInOnStart) {
            logInitialFadeSequence=true;
            FadeIn();
        }

        if(fadeOutOnStart) {
            FadeOut(fadeTime);
        }

        if (AutofadeOutDelay > 0f)
        {
            Invoke("FadeOut", AutofadeOutDelay);
        }

        CurrentAlpha = 0.6666667f;
    }

    public void FadeIn()
    {
        // Drops a pending AutofadeOutDelay fade out so it cannot cut the fade in short.
        CancelInvoke();

        FadeIn(fadeTime);
    }
    public void FadeOut()
    {
        FadeOut(fadeTime);
    }

    public void FadeIn(float newFadeTime)
    {
        StopAllCoroutines();

        StartCoroutine("FadeSequence", newFadeTime);
    }

    public void FadeOut(float newFadeTime)
    {
        // With nothing to fade, the object is hidden at once.
        if (texts == null || texts.Length == 0)
        {
            if (sprites == null || sprites.Length == 0)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        StopAllCoroutines();

        // A coroutine cannot start on an object inactive in the hierarchy, so the object is simply
        // deactivated instead.
        if (gameObject.activeInHierarchy) 
            StartCoroutine("FadeSequence", -newFadeTime);
        else
        {
            gameObject.SetActive(false);
        }
            
    }

    public void SetAlpha(float newAlpha)
    {
        if (CurrentAlpha == newAlpha) return;

        CurrentAlpha = newAlpha;

        if(sprites == null)
        {
            setupColors();
        }

        for(int i=0;i<sprites.Length;i++)
        {
            Color spriteColor = spritecolors != null ? spritecolors[i] : sprites[i].color;
            // Scales the recorded color, so SetAlpha(0.5f) on a child recorded at alpha 0.8 gives
            // 0.4, whatever earlier calls set.
            spriteColor.a *= newAlpha;
            sprites[i].color = spriteColor;
        }
        for(int i=0;i<texts.Length;i++)
        {
            Color textColor = textscolors != null ? textscolors[i] : texts[i].color;
            textColor.a *= newAlpha;
            texts[i].color = textColor;
        }
        
    }
	
    IEnumerator FadeSequence (float fadingOutTime) {
        gameObject.SetActive(true);

		bool fadingOut = fadingOutTime < 0;
        // A negated time marks a fade out: FadeOut with 0.5 s gives speed -2, so alpha starting at
        // a maxAlpha of 1 drops below 0 after about half a second of frames and the loop ends.
        float fadingOutSpeed= 1 / fadingOutTime;
        float alphaValue=maxAlpha;

        if(logInitialFadeSequence && !fadingOut)
        {
            alphaValue = 0f;
            logInitialFadeSequence = false;
        }


        while( (alphaValue >= 0 && fadingOut) || ( ( alphaValue <= 1 && !fadingOut) )) {
			alphaValue +=  Time.deltaTime * fadingOutSpeed;
			
			for(int i=0;i<sprites.Length;i++) {
                   
                Color newColor= spritecolors != null ? spritecolors[i] : sprites[i].color;
                newColor.a = Mathf.Min(newColor.a, alphaValue);
                newColor.a = Mathf.Clamp(newColor.a, 0f, 1f);
                sprites[i].color = newColor;
			}
            for(int i=0;i<texts.Length;i++) {

                Color newColor= textscolors != null ? textscolors[i] : texts[i].color;
                newColor.a = Mathf.Min(newColor.a, alphaValue);
                newColor.a = Mathf.Clamp(newColor.a, 0f, 1f);
                texts[i].color = newColor;
            }

            yield return null;
		}

        if (fadingOut) 
        {
            gameObject.SetActive(false);
        }
	}

}
