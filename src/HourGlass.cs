/*
 * Modal wait indicator: Activate blocks input at once, shows the visuals after half a second, and
 * the timer text then displays the seconds elapsed since activation.
 */
using UnityEngine;

public class HourGlass : MonoBehaviour
{
    public GameObject visuals;
    public GameObject blocker;
    public tk2dTextMesh timer;

    private float startTime = 0f;

    public static HourGlass ActiveInstance
    {
        get;
        private set;
    }

    void Awake()
    {
        HourGlass.ActiveInstance = this;
    }

    public void Activate(bool value = true)
    {
        this.startTime = Time.time;

        // Cancels a delayed show still pending from an earlier call, so a quick deactivate does
        // not reveal the visuals.
        this.CancelInvoke();

        this.blocker.SetActive( value );

        if (value)
        {
            this.Invoke("delayedShow", 0.5f);
        }
        else
        {
            this.visuals.SetActive( false );
        }
    }

    private void delayedShow()
    {
        this.visuals.SetActive( true );
    }

    void Update()
    {
        if (this.visuals.activeSelf)
        {
            this.timer.text = ( Time.time - this.startTime ).ToString();
        }
    }
}
