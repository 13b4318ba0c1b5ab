using UnityEngine;

/// <summary>
/// Placeholder for slowing down the game's framerate in debug mode; currently inactive.
/// </summary>
public class DebugSlowDown : MonoBehaviour {

    /// <summary>
    /// The targe frame rate to slow down to.
    /// </summary>
    public int TargetFPS = 3;


    /// <summary>
    /// The saved original framerate for restoration.
    /// </summary>
    private int savedTargetFPS = 60;

    private int savedVCount;


    /// <summary>
    /// Both hooks are empty, so enabling or disabling this component leaves the frame rate and
    /// vSync count untouched.
    /// </summary>
    private void OnEnable() {
    }


    private void OnDisable() {
    }

    private void LateUpdate() {
    }
}
