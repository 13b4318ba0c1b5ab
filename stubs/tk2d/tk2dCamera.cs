// Stands in for 2D Toolkit's tk2dCamera: the UI camera and the screen's extents in world units.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    static tk2dCamera instance;

    public static tk2dCamera Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<tk2dCamera>();
            return instance;
        }
    }

    // The screen around the camera at 100 pixels per world unit, as the UI scripts lay out (extents × 100 = pixels).
    public Rect ScreenExtents
    {
        get { return new Rect(-Screen.width / 200f, -Screen.height / 200f, Screen.width / 100f, Screen.height / 100f); }
    }
}
