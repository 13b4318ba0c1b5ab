/*
 * Reveals a message one character at a time. setMessage starts a one-second HOTween that drives
 * the TextLength property from zero up to the message length. Each change of that property redraws
 * the substring and, through TickText, plays a tick sound at randomly spaced moments. The static
 * noise started with the message is stopped whenever a set leaves the length unchanged.
 */
using UnityEngine;
using Holoville.HOTween;

public class ChatterText : MonoBehaviour {

    public float TickInterval = 0.125f;
    public float PitchMin = 0.5f;
    public float PitchMax = 1.5f;
    public float TickVariation = 0.5f;
    private float currentTickInterval;
	public tk2dTextMesh texMesh;
    public AudioClip TickClip;

    private AudioSource StaticSource;
	
	private int _textLength = 0;
	private string text;
	private Tweener myTweener;

	private float lastTicktime;
	
	void Awake () {

	}

	public void setMessage(string message) {
		_textLength = 0;
		text = message;
		texMesh.text = string.Empty;

		if (myTweener != null)
			myTweener.Kill ();
		if (message.Length > 0) {
	        Debug.LogWarning("msg: " + message);
			myTweener = HOTween.To (this, 1.0f, new TweenParms().Prop ("TextLength", message.Length));
		}

        if (Soundman.ActiveInstance != null)
        {
            StaticSource = Soundman.ActiveInstance.PlayBattleSound(Soundman.ActiveInstance.staticNoise,0.75f,0.8f,1.2f,true);
        }

    }

    public void TickText () {
        if (Time.time - lastTicktime > currentTickInterval) {
            lastTicktime = Time.time;
            // The next gap is TickInterval plus or minus TickVariation, so with the defaults it
            // can fall anywhere between -0.375 and 0.625 seconds.
            currentTickInterval = (TickInterval + UnityEngine.Random.Range(-TickVariation, TickVariation));

            if (Soundman.ActiveInstance != null) {
				Soundman.ActiveInstance.PlayBattleSound(TickClip,0.5f,PitchMin,PitchMax,true);
            }
        }
    }


	public int TextLength
	{
		get
		{
			return _textLength;
		}
		set
		{

			if (_textLength != value)
			{
				TickText();
			} else if (StaticSource != null)
			{
				StaticSource.Stop();
			}
			_textLength = value;

			// The value must stay within the message length, and the tween ends at exactly
			// message.Length.
			texMesh.text = text.Substring(0, value);
		}
	}
}
