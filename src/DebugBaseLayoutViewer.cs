using UnityEngine;

/// <summary>
/// Debug screen for displaying bases as graphical ASCII cell states.
/// </summary>
public sealed class DebugBaseLayoutViewer : MonoBehaviour {

    /// <summary>
    /// The choosen magnification of the display.
    /// </summary>
    [Range(1, 32)]
    public float Magnification = 16;


    /// <summary>
    /// The color for unoccupied cells.
    /// </summary>
    public Color UnoccupiedColor = Color.black;


    /// <summary>
    /// The color for reactor cells.
    /// </summary>
	public Color MainReactorColor = Color.yellow;


    /// <summary>
    /// The color for occupied cells with enough energy.
    /// </summary>
    public Color PoweredColor = Color.cyan;


    /// <summary>
    /// The color for unpowered but occupied cells.
    /// </summary>
	public Color UnpoweredColor = Color.red;


    /// <summary>
    /// The pulse frequency for a graphical cell debug effect.
    /// </summary>
    [Range(1, 16)]
    public float PulseSpeed = 4;
}
