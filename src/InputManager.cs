using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    private const string ScrollWheel = "Scroll Wheel";

    private const string DebugEngageButton = "DebugEngageButton";

    /// <summary>
    /// <para>
    /// Represents an undefined lane.
    /// This is simply a placeholder to get the default lane as result of
    /// selecing a lane in methods like Register() or Deregister().
    /// </para>
    /// </summary>
    public const int UndefinedLaneID = int.MinValue;
	
    public const int DefaultLaneID = 0;
    public const int DebugLaneID = int.MaxValue;

    /// <summary>
    /// List of handlers for the debug input lane.
    /// </summary>
    private static InputLane debugLane = CreateLane(DebugLaneID);

    private static InputLane defaultLane = CreateLane(DefaultLaneID);

    /// <summary>
    /// Custom lanes may be used to create a third lane besides
    /// the debug and the default lane.
    /// </summary>
    private static List<InputLane> customLanes = new List<InputLane>();

    /// <summary>
    /// Contains player controls currently pressed.
    /// </summary>
    private static InputState inputState = new InputState();

    public bool DebugEnabled;

    public bool[] DebugViewButtonStates;

    public bool[] DebugViewDebugButtonStates;


    public static void Initialize(int[] customLaneIDs)
    {
        debugLane.Handlers.Clear();
        defaultLane.Handlers.Clear();

        foreach (var lane in customLanes)
            lane.Handlers.Clear();

        customLanes.Clear();

        // Create as many unique ID's for the custom lanes as specified
        // via the customLaneID array.

        if (customLaneIDs != null)
        {
            foreach (int customLaneID in customLaneIDs)
            {
                if (customLaneID == DefaultLaneID)
                {
                    Debug.LogError("The default lane ID " + DefaultLaneID + " cannot be used for a custom lane ID! Please choose another ID.");
                    return;
                }

                if (customLaneID == DebugLaneID)
                {
                    Debug.LogError("The debug lane ID " + DebugLaneID + " cannot be used for a custom lane ID! Please choose another ID.");
                    return;
                }

                if (customLaneID == UndefinedLaneID)
                {
                    Debug.LogError("The undefined lane ID " + UndefinedLaneID + " cannot be used for a custom lane ID! Please choose another ID.");
                    return;
                }

                var lane = CreateLane(customLaneID);
                customLanes.Add(lane);
            }
        }
    }

    public static bool IsRegistered(InputHandlerBase handler, int laneID = DefaultLaneID)
    {
        if (handler == null)
        {
            Debug.LogError("No input handler passed!");
            return false;
        }

        var lane = Select(laneID);
        return lane.Handlers.Contains(handler);
    }

    /// <summary>
    /// Staright forward lane selection forwarding Register() to the lane specified
	/// by the passed ID.
    /// </summary>
    /// <returns>
    /// Returns the ID of the selected lane.
    /// </returns>
    public static int Register(InputHandlerBase handler, int laneID = DefaultLaneID)
    {
        if (handler == null)
        {
            Debug.LogError("No input handler passed!");
            return UndefinedLaneID;
        }

        var selectedLane = Select(laneID);

        var list = selectedLane.Handlers;
        list.Insert(0, handler);

        return selectedLane.ID;
    }

    /// <summary>
    /// Staright forward lane selection forwarding deregistering to specific lane.
    /// </summary>
    public static void Deregister(InputHandlerBase handler, int laneID = DefaultLaneID)
    {
        if (handler == null)
        {
            Debug.LogError("No input handler passed!");
            return;
        }

        var lane = Select(laneID);

        var list = lane.Handlers;
        var index = list.IndexOf(handler);
        if (index == -1)
        {
            Debug.LogWarning("The input handler has not been registered! Ignoring. " + handler);
            return;
        }
        else
        {
            list.RemoveAt(index);
        }
    }

    private void Awake()
    {
        DebugViewButtonStates = inputState.Buttons;
        DebugViewDebugButtonStates = inputState.DebugButtons;
    }

    private void Update()
    {
        UpdateInputState(inputState);

        if (DebugEnabled)
            DebugUpdate(inputState);

        // Process all registered handlers and give him use of the inputstate
        // in order of last registered first.

        var handlers = new InputHandlerBase[0];

        System.Array.Resize(ref handlers, defaultLane.Handlers.Count);
        defaultLane.Handlers.CopyTo(handlers);
        foreach (var handler in handlers)
        {
            if (handler.Handle(inputState))
                break;
        }

        foreach (var lane in customLanes)
        {
            System.Array.Resize(ref handlers, lane.Handlers.Count);
            lane.Handlers.CopyTo(handlers);
            foreach (var handler in handlers)
            {
                if (handler.Handle(inputState))
                    break;
            }
        }
    }

    /// <summary>
    /// Private helper method which returns the lane selected by the passed
    /// lane ID or the default lane if an unknown lane ID is passed.
    /// </summary>
    private static InputLane Select(int laneID)
    {
        if (laneID == UndefinedLaneID)
        {
            Debug.LogWarning("Cannot select the lane with the undefined lane ID " + UndefinedLaneID + "! Selecting the default lane instead. (The call to this might cause unexpected behaviour and should be fixed!)");
            return defaultLane;
        }

        if (laneID == DebugLaneID)
            return debugLane;

        if (laneID != DefaultLaneID)
        {
            foreach (var lane in customLanes)
            {
                if (lane.ID == laneID)
                    return lane;
            }
        }

        return defaultLane;
    }

    private static void UpdateInputState(InputState inputState)
    {
        inputState.PreviousScrollWheel = inputState.ScrollWheel;
        inputState.PreviousPointerPosition = inputState.PointerPosition;

        for (var buttonIndex = 0u; buttonIndex < InputState.ButtonCount; buttonIndex++)
        {
            inputState.PreviousButtons[buttonIndex] = inputState.Buttons[buttonIndex];
        }

        inputState.ScrollWheel = Input.GetAxis(ScrollWheel);
        inputState.PointerPosition = Input.mousePosition;
        inputState.Buttons[InputState.ButtonClick] = Input.GetMouseButton((int)InputState.ButtonClick);
    }

    private static InputLane CreateLane(int laneID)
    {
        return new InputLane
		{
			ID = laneID
		};
    }

    private static void DebugUpdate(InputState inputState)
    {
        inputState.DebugButtons[InputState.DebugEngageButton] = Input.GetButton(DebugEngageButton);

        var debugHandlers = debugLane.Handlers.ToArray();
        foreach (var handler in debugHandlers)
        {
            handler.Handle(InputManager.inputState);
        }

        for (var debugButtonIndex = 0u; debugButtonIndex < InputState.DebugButtonCount; debugButtonIndex++)
        {
            inputState.DebugPreviousButtons[debugButtonIndex] = inputState.DebugButtons[debugButtonIndex];
            inputState.DebugButtons[debugButtonIndex] = false;
        }
    }

    /// <summary>
    /// An input lane simply consits of a unique ID and a list of input handlers
    /// </summary>
    private class InputLane
    {
        internal int ID = UndefinedLaneID;

        internal List<InputHandlerBase> Handlers = new List<InputHandlerBase>();
    }
}
