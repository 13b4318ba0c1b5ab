// Stands in for 2D Toolkit's tk2dUIProgressBar: a 0..1 value that clips its bar and tells when it changes.
using System;
using UnityEngine;

public class tk2dUIProgressBar : MonoBehaviour
{
    public tk2dClippedSprite clippedSpriteBar;
    public tk2dSlicedSprite slicedSpriteBar;

    public event Action OnProgressChange;

    float percent;

    public float Value
    {
        get { return percent; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == percent) return;
            percent = v;
            if (clippedSpriteBar != null) clippedSpriteBar.clipTopRight = new Vector2(percent, clippedSpriteBar.clipTopRight.y);
            if (OnProgressChange != null) OnProgressChange();
        }
    }
}
