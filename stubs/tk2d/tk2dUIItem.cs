// Stands in for 2D Toolkit's tk2dUIItem: a touchable item whose events a click raises.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action<tk2dUIItem> OnClickUIItem;

    // Whether a touch went down on the item and has not been released.
    public bool IsPressed { get; private set; }

    // A touch on the item: pressed, released over it, clicked.
    public void SimulateClick()
    {
        SimulateDown();
        SimulateUp();
        if (OnClick != null) OnClick();
        if (OnClickUIItem != null) OnClickUIItem(this);
    }

    // The press and the release of a touch apart, as a drag that starts on the item raises them.
    public void SimulateDown()
    {
        IsPressed = true;
        if (OnDown != null) OnDown();
    }

    public void SimulateUp()
    {
        IsPressed = false;
        if (OnUp != null) OnUp();
    }

    // In 2D Toolkit this re-links the item to a parent item for event bubbling; items here raise only their own events.
    public void UpdateParent() { }
}
