// Stands in for 2D Toolkit's tk2dUIScrollbar: a slider value from minValue (this game's addition) to 1.
// A new value is sent to the method the scene names on its target, as a drag of the thumb does.
using UnityEngine;

public class tk2dUIScrollbar : MonoBehaviour
{
    public float minValue;
    public GameObject SendMessageTarget;
    public string SendMessageOnScrollMethodName = "";

    float percent;

    public float Value
    {
        get { return percent; }
        set
        {
            float changed = Mathf.Clamp(value, minValue, 1f);
            if (changed == percent) return;
            percent = changed;
            if (SendMessageTarget != null && SendMessageOnScrollMethodName.Length > 0) SendMessageTarget.SendMessage(SendMessageOnScrollMethodName);
        }
    }
}
