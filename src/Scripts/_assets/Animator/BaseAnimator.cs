/*
 * Animates this object's local transform each frame from the values cached in Start. It adds up
 * rotation, swings x and y around basePosition, and ping-pongs scale on each selected axis.
 * scaleUp and scaleDown separately form an endless HOTween loop on the y scale, using the
 * TransformScaleY property. Because Update writes the cached values back, changes made to the
 * transform elsewhere are overwritten while an option is on.
 */
using UnityEngine;
using Holoville.HOTween;


public class BaseAnimator : MonoBehaviour {
	[HeaderAttribute("Rotation")]
	public bool Rotate = false;
	public float ObjYRotationPerSecond = 0f;
	public float ObjXRotationPerSecond = 0f;
	public float ObjZRotationPerSecond = 0f;
	
	[HeaderAttribute("Oscillation")]
    public bool Oscillate = false;
	public float ObjOscillationsPerSecond = 0f;
    public float ObjOscillationsXPerSecond = 0f;
	public float ObjOscillationHeight = 10f;
    public float ObjOscillationXHeight = 10f;
    public float oscillationStartTime = 0f;

	[HeaderAttribute("Scaling")]
	public bool Scale = false;
	public bool ScaleX = false;
	public bool ScaleY = false;
	public bool ScaleZ = false;
	public float ScaleXCyclesPerSecond = 1f;
	public float ScaleXMax = 1f;
	public float ScaleXMin = 0.5f;
	public float ScaleYCyclesPerSecond = 1f;
	public float ScaleYMax = 1f;
	public float ScaleYMin = 0.5f;
	public float ScaleZCyclesPerSecond = 1f;
	public float ScaleZMax = 1f;
	public float ScaleZMin = 0.5f;

    public bool DontDeactivateInBattle;

    private Vector3 rotation;
	public Vector3 position;
	private Vector3 scale;
	public Vector3 basePosition;
    //hotween handles
    private Vector3 localScale;
    /// <summary>
    /// HOTween tweens this property by its name; the setter copies localScale, changes y and writes
    /// it back because Vector3 is a struct.
    /// </summary>
    public float TransformScaleY
    {
        get
        {
            return this.transform.localScale.y;
        }
        set
        {
            localScale = this.transform.localScale;
            localScale.y = value;

            this.transform.localScale = localScale;
        }
    }


	void Start()
	{
		scale = gameObject.transform.localScale;
		rotation = gameObject.transform.localEulerAngles;
		position = gameObject.transform.localPosition;
		basePosition = position;
        // A random phase offset of 0 to ObjOscillationsPerSecond, so copies don't move in step.
        // Oscillation adds it to the phase; scaling subtracts it from Time.time.
        oscillationStartTime = Time.time + Random.Range(0, ObjOscillationsPerSecond); 


	}

	


    public void scaleUp()
    {
        // Each half takes 1/ScaleYCyclesPerSecond seconds; OnComplete calls the other method, so
        // one call keeps the loop running.
        HOTween.To(this, 1.0f / ScaleYCyclesPerSecond, new TweenParms().Prop("TransformScaleY", ScaleYMax).Ease(EaseType.EaseInOutCirc).OnComplete(scaleDown));
    }

    public void scaleDown()
    {
        HOTween.To(this, 1.0f / ScaleYCyclesPerSecond, new TweenParms().Prop("TransformScaleY", ScaleYMin).Ease(EaseType.EaseInOutCirc).OnComplete(scaleUp));
    }

	public void Update()
	{		
		if(Rotate)
		{
			// Degrees added up per axis; 90 per second at 60 fps adds 1.5 each frame.
			rotation.x += ObjXRotationPerSecond * Time.deltaTime;
			rotation.y += ObjYRotationPerSecond * Time.deltaTime;
			rotation.z += ObjZRotationPerSecond * Time.deltaTime;
			gameObject.transform.localEulerAngles = rotation;
		}
		
		if(Oscillate)
		{
            // With phase p, Abs(p % 2 - 1) is a triangle wave: 1 at p=0, 0 at p=1, 1 at p=2.
            // Mathfx.Hermite gets bounds of plus and minus half the height, so one full swing
            // takes 2/frequency seconds. A frequency of 0 leaves that axis still.
            if (ObjOscillationsXPerSecond > 0)
                position.x = basePosition.x + Mathfx.Hermite(-ObjOscillationXHeight * 0.5f,
                    ObjOscillationXHeight * 0.5f,
                    Mathf.Abs(((Time.time * ObjOscillationsXPerSecond) + oscillationStartTime) % 2 - 1));
            if(ObjOscillationsPerSecond > 0)
                position.y = basePosition.y + Mathfx.Hermite(-ObjOscillationHeight * 0.5f,
                    ObjOscillationHeight * 0.5f,
                    Mathf.Abs(((Time.time * ObjOscillationsPerSecond) + oscillationStartTime) % 2 - 1));
			
			gameObject.transform.localPosition = position;
		}

		if(Scale)
		{

			if(ScaleX)
				scale.x = Mathf.PingPong((Time.time - oscillationStartTime) * ScaleXCyclesPerSecond, ScaleXMax-ScaleXMin)+ScaleXMin;
			if(ScaleY)
				scale.y = Mathf.PingPong((Time.time - oscillationStartTime) * ScaleYCyclesPerSecond, ScaleYMax-ScaleYMin)+ScaleYMin;
			if(ScaleZ)
				scale.z = Mathf.PingPong((Time.time - oscillationStartTime) * ScaleZCyclesPerSecond, ScaleZMax-ScaleZMin)+ScaleZMin;
			gameObject.transform.localScale = scale;
		}
	}

	void OnEnable()
	{
	
	}

	void OnDisable()
	{

	}
}
