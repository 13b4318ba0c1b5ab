using UnityEngine;

/// <summary>
/// Informal gui for displaying the current framerate according to to the update function.
/// </summary>
public class FPSDisplay : MonoBehaviour {

    /// <summary>
    /// The time between framerate polling calculations.
    /// </summary>
    public float updateInterval = 0.1f;


    /// <summary>
    /// The framerate indication label.
    /// </summary>
    public tk2dTextMesh fpsText;
    private float accum;


    /// <summary>
    /// The frame counter for calculating the framerate.
    /// </summary>
    private int frames;


    /// <summary>
    /// The previously computed framerate.
    /// </summary>
    private int lastFps;


    /// <summary>
    /// The timeleft.
    /// </summary>
    private float timeleft;


    private float timeA;
    private float maxFps = 60f;


    /// <summary>
    /// Initializes the framerate counter and label.
    /// </summary>
    private void Start() {
		// Starts with a full interval, so the first label update waits updateInterval seconds.
		timeleft = updateInterval;
    }

    /// <summary>
    /// Performs the framerate calculations every update cycle.
    /// </summary>
    private void Update() {
		timeleft -= Time.deltaTime;
		// Adds this frame's rate scaled by timeScale, e.g. 0.02 s at scale 1 adds 50; at scale 0
		// it adds 0.
		accum += Time.timeScale / Time.deltaTime;
		frames++;

        // Only every interval seconds the framerate is updated.
		if (timeleft <= 0.0) {
			// With vSyncCount 0 the float division gives infinity, so the averaged rate wins; with
			// vSyncCount 2 the shown rate is capped at 30.
			float fps = Mathf.Min(maxFps / QualitySettings.vSyncCount, accum / frames);
			// The label is rewritten only when the integer value changes.
			if (lastFps != (int)fps) {
				this.fpsText.text = ((int)fps).ToString() + " HZ";
				lastFps = (int)fps;
			}
            // next interval
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
