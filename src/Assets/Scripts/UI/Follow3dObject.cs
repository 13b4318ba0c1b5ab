/*
 * Pins this GUI object over a 3D target: each LateUpdate it projects the target through the main
 * camera to screen space, maps that into the tk2d camera's world at z 0, and sets it as its local
 * position. When doScalePerDistance is on, it also scales the object by the DistanceCamera zoom.
 * When fadeOnPitch is also on, it fades the object through a CompoundTk2dFader as the camera pitch
 * flattens.
 */
using System.Collections.Generic;
using UnityEngine;

public class Follow3dObject : MonoBehaviour
{
  /// <summary>
  /// Static registry shared by every instance; entries are added in OnEnable and removed in
  /// OnDisable.
  /// </summary>
  private static List<Follow3dObject> followers = new List<Follow3dObject>();
  public float scaleFactor = 0.06f;
  public GameObject target;
  private Camera camera3d;
  private Camera camera2d;

  public float stopScaleAtMinDist;
  public float stopScaleAtMaxDist;
  public bool doScalePerDistance;
  public bool fadeOnPitch;
  private DistanceCamera distanceCamera;
  private float distanceMin;
  private float distanceMax;

  private float pitchFadestart = 30f;
  private float pitchFadeend = 20f;

  private CompoundTk2dFader compoundTk2dFader;

  private Vector3 currentLocalScale = Vector3.one;

  public GameObject Target
  {
    get
    {
      return target;
    }
    set
    {
      target = value;
      // The setter repositions at once only after Awake has cached both cameras; before that, the
      // first LateUpdate places the object.
      if (target != null && camera3d!=null && camera2d != null)
      {
        LateUpdate();
      }
    }
  }

  void Start()
  {

  }

  void Awake()
  {
    camera3d = Camera.main;
    camera2d = tk2dCamera.Instance.GetComponent<Camera>();

    distanceCamera = camera3d.GetComponent<DistanceCamera>();
    // Cached here, then re-read every frame in LateUpdate while scaling is on, so a camera mode
    // switch is picked up.
    distanceMin = distanceCamera.CurrentMode.DistanceMin;
    distanceMax = distanceCamera.CurrentMode.DistanceMax;

    if ( this.fadeOnPitch )
    {
        // The fader is fetched only if fadeOnPitch is already set when Awake runs, and the fade
        // code needs that component.
        this.compoundTk2dFader = this.GetComponent<CompoundTk2dFader>();
    }
  }

  void LateUpdate()
  {
    if (target == null)
    {
      return;
    }
    
    Vector3 screenPos = camera3d.WorldToScreenPoint(new Vector3(target.transform.position.x, target.transform.position.y, target.transform.position.z));
    Vector3 worldPos = camera2d.ScreenToWorldPoint(screenPos);
    // Zeroing z keeps the 2D element on the tk2d plane whatever depth the projection returns.
    worldPos.z = 0;

    transform.localPosition = worldPos;

    if ( this.doScalePerDistance )
    {
        this.distanceMin = distanceCamera.CurrentMode.DistanceMin;
        this.distanceMax = distanceCamera.CurrentMode.DistanceMax;

        // The camera distance is clamped to [stopScaleAtMinDist, stopScaleAtMaxDist], so scale is
        // inversely proportional to it; e.g. DistanceMin 100, DistanceMax 1000, clamped distance
        // 500, scaleFactor 0.06 gives 1/(0.1*500*0.06) = 1/3.
        float scale = 1.0f / ( this.distanceMin / this.distanceMax  * Mathf.Min(this.stopScaleAtMaxDist, Mathf.Max(this.distanceCamera.Distance, this.stopScaleAtMinDist)) * this.scaleFactor);

        this.currentLocalScale.x = this.currentLocalScale.y = this.currentLocalScale.z = scale;
        this.transform.localScale = this.currentLocalScale;

        if ( this.fadeOnPitch )
        {
            if ( this.distanceCamera.targetPitch < this.pitchFadestart )
            {
                // Alpha falls linearly from 1 at pitch 30 to 0 at pitch 20 and is held at 0 below
                // that; e.g. pitch 25 gives (25-20)/10 = 0.5.
                float a = Mathf.Max(0f, (this.distanceCamera.targetPitch - this.pitchFadeend) / (this.pitchFadestart - this.pitchFadeend));

                this.compoundTk2dFader.SetAlpha( a );
            }
            else
            {
                this.compoundTk2dFader.SetAlpha( 1f );
            }
        }
    }


  }

  void OnEnable()
  {
    followers.Add(this);
  }

  void OnDisable()
  {
    followers.Remove(this);
  }
}
