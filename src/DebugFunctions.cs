using UnityEngine;

/// <summary>
/// Debug screen for special debugging cheats/commands.
/// </summary>
public class DebugFunctions : MonoBehaviour {

    /// <summary>
    /// The restart button.
    /// </summary>
    public tk2dUIItem ButtonRestart;


    /// <summary>
    /// Enables button events.
    /// </summary>
    private void OnEnable() {
		// Subscribing here and unsubscribing in OnDisable keeps exactly one handler attached while
		// enabled, however often the component toggles.
		ButtonRestart.OnClick += this.restartClient;
    }


    /// <summary>
    /// Disables button events.
    /// </summary>
    private void OnDisable() {
        ButtonRestart.OnClick -= this.restartClient;
    }


    /// <summary>
    /// Handles the restart button click; currently without effect.
    /// </summary>
    private void restartClient() {
    }
}
