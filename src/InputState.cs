/*
 * Holds one frame of pointer, scroll-wheel and button input plus the previous frame's values, and
 * derives edge states by comparing the two. Each frame, InputManager copies the current values
 * into the Previous fields, reads new ones from Unity, and passes the same instance to every
 * registered handler. Button and debug button queries index parallel arrays sized by ButtonCount
 * and DebugButtonCount, so an index at or above the count throws IndexOutOfRangeException.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Provides read and write access to the button states using only ID's, which
/// are hidden behind properties.
/// </summary>
public class InputState
{
    /// <summary>
    /// The count of buttons tracked by the input state.
    /// </summary>
    public const uint ButtonCount = 1;

    /// <summary>
    /// Edge state of a button over two frames; Down and Up each last a single frame.
    /// </summary>
    public enum ButtonState
    {
        Released,

        Down,

        Held,

        Up
    }

    public const uint ButtonClick = 0;


    /// <summary>
    /// The count of debug buttons used by the game, usually starting from zero.
    /// </summary>
    public const uint DebugButtonCount = 1;

    public const uint DebugEngageButton = 0;

    public Vector3 PointerPosition = default(Vector3);


    /// <summary>
    /// Scrollwheel input as sent by Unity.
    /// </summary>
    public float ScrollWheel;

    public Vector3 PreviousPointerPosition = default(Vector3);

    public float PreviousScrollWheel;

    /// <summary>
    /// Indexed by ButtonClick; InputManager fills slot 0 from mouse button 0.
    /// </summary>
    public bool[] Buttons = new bool[InputState.ButtonCount];

    public bool[] PreviousButtons = new bool[InputState.ButtonCount];

    /// <summary>
    /// InputManager clears these to false after the debug handlers run, so they hold true only
    /// during a frame's debug pass.
    /// </summary>
    public bool[] DebugButtons = new bool[InputState.DebugButtonCount];

    public bool[] DebugPreviousButtons = new bool[InputState.DebugButtonCount];

    /// <summary>
    /// Pressed now but not before gives Down, pressed in both frames gives Held, released now after
    /// being pressed gives Up, and released in both falls through to Released.
    /// </summary>
    public InputState.ButtonState GetButtonState(uint buttonIndex)
    {
        var state = InputState.ButtonState.Released;

        var buttonPressed = Buttons[buttonIndex];
        var previousButtonPressed = PreviousButtons[buttonIndex];

        if (buttonPressed && buttonPressed != previousButtonPressed)
            state = InputState.ButtonState.Down;
        else if (buttonPressed && buttonPressed == previousButtonPressed)
            state = InputState.ButtonState.Held;
        else if (!buttonPressed && buttonPressed != previousButtonPressed)
            state = InputState.ButtonState.Up;

        return state;
    }

    /// <summary>
    /// Matches GetButtonState returning Down, so it is true only on the first frame of a press.
    /// </summary>
    public bool ButtonDown(uint buttonIndex)
    {
        var buttonPressed = Buttons[buttonIndex];
        var previousButtonPressed = PreviousButtons[buttonIndex];

        return buttonPressed && buttonPressed != previousButtonPressed;
    }


    public bool ButtonUp(uint buttonIndex)
    {
        var buttonPressed = Buttons[buttonIndex];
        var previousButtonPressed = PreviousButtons[buttonIndex];

        return !buttonPressed && buttonPressed != previousButtonPressed;
    }

    public bool ButtonHeld(uint buttonIndex)
    {
        var buttonPressed = Buttons[buttonIndex];
        var previousButtonPressed = PreviousButtons[buttonIndex];

        return buttonPressed && buttonPressed == previousButtonPressed;
    }

    /// <summary>
    /// Uses the same table as GetButtonState, read from the debug arrays.
    /// </summary>
    public InputState.ButtonState GetDebugButtonState(uint buttonIndex)
    {
        var state = InputState.ButtonState.Released;

        var buttonPressed = DebugButtons[buttonIndex];
        var previousButtonPressed = DebugPreviousButtons[buttonIndex];

        if (buttonPressed && buttonPressed != previousButtonPressed)
            state = InputState.ButtonState.Down;
        else if (buttonPressed && buttonPressed == previousButtonPressed)
            state = InputState.ButtonState.Held;
        else if (!buttonPressed && buttonPressed != previousButtonPressed)
            state = InputState.ButtonState.Up;

        return state;
    }

    public bool DebugButtonDown(uint buttonIndex)
    {
        var buttonPressed = DebugButtons[buttonIndex];
        var previousButtonPressed = DebugPreviousButtons[buttonIndex];

        return buttonPressed && buttonPressed != previousButtonPressed;
    }

    public bool DebugButtonUp(uint buttonIndex)
    {
        var buttonPressed = DebugButtons[buttonIndex];
        var previousButtonPressed = DebugPreviousButtons[buttonIndex];

        return !buttonPressed && buttonPressed != previousButtonPressed;
    }


    public bool DebugButtonHeld(uint buttonIndex)
    {
        var buttonPressed = DebugButtons[buttonIndex];
        var previousButtonPressed = DebugPreviousButtons[buttonIndex];

        return buttonPressed && buttonPressed == previousButtonPressed;
    }
}
