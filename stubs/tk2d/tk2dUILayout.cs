// Stands in for 2D Toolkit's tk2dUILayout: a layout box whose bounds can be set.
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
    Vector3 boundsMin, boundsMax;

    public void SetBounds(Vector3 pMin, Vector3 pMax)
    {
        boundsMin = pMin;
        boundsMax = pMax;
    }
}
