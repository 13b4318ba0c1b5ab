/*
 * Pins a GUI object over a 3D transform by projecting through the main camera into tk2d space. It
 * scales the object linearly with the target's distance from the camera: maxScale at nearDistance
 * or closer, minScale at farDistance or beyond.
 */
using UnityEngine;

public class Follow3dObject2 : MonoBehaviour
{
  public float minScale = 0.8f;
  public float maxScale = 1.2f;
  public float farDistance = 1000;
  public float nearDistance = 250;
  private float scaleRange;
  private float distRange;
  public Transform target;
  private Camera camera3d;
  private Camera camera2d;
  private float distToCam;
  private float scaleFactor;
  private Vector3 screenpos;
  private Vector3 worldPos;

  private Vector3 currentLocalScale = Vector3.one;
  void Awake()
  {
    camera3d = Camera.main;
    camera2d = tk2dCamera.Instance.GetComponent<Camera>();
  }

  void OnEnable()
  {
    // The ranges are computed only on enable, so changing the limits afterwards takes effect after
    // re-enabling.
    scaleRange = maxScale - minScale;
    distRange = farDistance - nearDistance;
  }

  void LateUpdate()
  {
    if (target == null)
    {
      return;
    }
    screenpos = camera3d.WorldToScreenPoint(new Vector3(this.target.position.x, this.target.position.y, target.position.z));
    worldPos = camera2d.ScreenToWorldPoint(screenpos);
    worldPos.z = 0;

    this.transform.localPosition = worldPos;

    distToCam = Vector3.Distance(this.target.position, camera3d.transform.position);


    // Clamps the distance to [near, far] and rebases it at 0; e.g. with the defaults, 625 becomes
    // 375.
    distToCam = Mathf.Min(farDistance, Mathf.Max(nearDistance, distToCam)) - nearDistance;


    scaleFactor = distToCam / distRange;

    // 375/750 = 0.5 gives 1.2 - 0.5*0.4 = 1.0; z scale stays at 1.
    scaleFactor = maxScale - scaleFactor * scaleRange;

    this.currentLocalScale.x = this.currentLocalScale.y = scaleFactor;

    this.transform.localScale = this.currentLocalScale;

  }
}
