using UnityEngine;

public class LoadingScreenBgResizer : MonoBehaviour
{
    public tk2dSprite bgSprite; // Reference to the background image.

    private static int screenWidth = 0; // Cached screen width.
    private static int screenHeight = 0; // Cached screen height.
    private float currentTime;
    private float bitmapWidth;
    private float bitmapHeight;
    private float bitmapRatio;

    private float updateInterval = 0.5f;

    private void Awake()
    {
        this.bitmapWidth = this.bgSprite.CurrentSprite.boundsData[1].x;
        this.bitmapHeight = this.bgSprite.CurrentSprite.boundsData[1].y;
        this.bitmapRatio = this.bitmapWidth / this.bitmapHeight;
    }

    private void OnEnable()
    {
        screenWidth = 0;
        screenHeight = 0;
        this.currentTime = this.updateInterval + 1.0f;
    }

    private void Update()
    {
        this.currentTime += Time.deltaTime;

        // Every interval we want to resize the background, not every frame.
        if (this.currentTime > this.updateInterval)
        {
            this.currentTime = 0.0f;

            // Resize only if the resolution has changed.
            if (screenWidth != Screen.width || screenHeight != Screen.height)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;

                // Adjust the bounds of the background's layout object to the current screen
                // bounds so that tk2dUILayout and tk2dUIAnchor can initialize dynamically.
                tk2dUILayout layout = this.gameObject.GetComponent<tk2dUILayout>();
                if (layout)
                {
                    Vector3 cameraOffset = tk2dCamera.Instance.transform.position;
                    Vector3 bottomLeft = new Vector3(tk2dCamera.Instance.ScreenExtents.xMin + cameraOffset.x, tk2dCamera.Instance.ScreenExtents.yMin + cameraOffset.y, 1.0f);
                    Vector3 topRight = new Vector3(tk2dCamera.Instance.ScreenExtents.xMax + cameraOffset.x, tk2dCamera.Instance.ScreenExtents.yMax + cameraOffset.y, 1.0f);
                    layout.SetBounds(bottomLeft, topRight);

                    // Calculate the new screen ratio.
                    float screenRatio = (float)Screen.width / (float)Screen.height;

                    // If this screen ratio is smaller of equal to the bitmap then we can use the height as main mechanism. Otherwise we use the width.
                    if (screenRatio <= this.bitmapRatio)
                    {
                        this.bgSprite.scale = new Vector3(this.bgSprite.scale.y, this.bgSprite.scale.y, this.bgSprite.scale.z);
                    }
                    else
                    {
                        this.bgSprite.scale = new Vector3(this.bgSprite.scale.x, this.bgSprite.scale.x, this.bgSprite.scale.z);
                    }
                }
            }
        }
    }
}
