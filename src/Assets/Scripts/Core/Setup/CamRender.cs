/*
 * Forces a windowed 640 by 480 screen resolution when the object wakes.
 */
using UnityEngine;

public class CamRender : MonoBehaviour {
    public tk2dSprite renderSprite;
    public RenderTexture tex;

    public int ratio = 32;

    void Awake()
    {
        Screen.SetResolution(640, 480, false);
    }
}
