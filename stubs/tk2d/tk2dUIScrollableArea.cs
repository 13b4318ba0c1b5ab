// Stands in for 2D Toolkit's tk2dUIScrollableArea: content and visible lengths and a 0..1 scroll value.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
    public GameObject contentContainer;
    public float ContentLength;
    public float VisibleAreaLength;

    public event Action<tk2dUIScrollableArea> OnScroll;

    float percent;

    public float Value
    {
        get { return percent; }
        set
        {
            SetScrollPercentWithoutEvent(value);
            if (OnScroll != null) OnScroll(this);
        }
    }

    public void SetScrollPercentWithoutEvent(float value)
    {
        percent = Mathf.Clamp01(value);
    }
}
