// Stands in for 2D Toolkit's tk2dUILayout: a layout box; it lays out no items here, so setting its bounds keeps nothing.
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
    public void SetBounds(Vector3 pMin, Vector3 pMax) { }
}
