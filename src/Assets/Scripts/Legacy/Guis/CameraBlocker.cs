/*
 * Sets a static flag while the attached tk2dUIItem is pressed, so other code can ignore camera
 * input during UI presses. The handlers are hooked on enable and unhooked on disable.
 */
using UnityEngine;

public class CameraBlocker : MonoBehaviour
{

    private tk2dUIItem uiItem;
    

    /// <summary>
    /// Shared by every instance, so the latest press or release of any of them decides its value.
    /// </summary>
    public static bool cameraIsBlocked = false;

    void Awake()
    {
        uiItem = gameObject.GetComponent<tk2dUIItem>();
    }

    void blockCam()
    {
        cameraIsBlocked = true;
    }
    void releaseCam()
    {
        cameraIsBlocked = false;
    }

    void OnEnable()
    {

        if (uiItem != null)
        {
            uiItem.OnDown += blockCam;
            uiItem.OnUp += releaseCam;
        }
    }

    void OnDisable()
    {
        if (uiItem != null)
        {
            uiItem.OnDown -= blockCam;
            uiItem.OnUp -= releaseCam;
            if (uiItem.IsPressed) releaseCam(); // its release would come no more
        }
    }
}
