// Stands in for 2D Toolkit's tk2dUIScrollbar: a slider value from minValue (this game's addition) to 1.
using UnityEngine;

public class tk2dUIScrollbar : MonoBehaviour
{
    public float minValue;

    float percent;

    public float Value
    {
        get { return percent; }
        set { percent = Mathf.Clamp(value, minValue, 1f); }
    }
}
