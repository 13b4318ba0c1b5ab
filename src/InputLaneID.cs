/// <summary>
/// Lane IDs for InputManager: 0 is the default lane, int.MaxValue the debug lane, and AllCustomIDs
/// lists two custom lanes.
/// </summary>
public static class InputLaneID
{
    public const int Default = 0;

    public const int Debug = int.MaxValue;



    public const int CameraPlayerInput = 1;

    public const int InteractionPlayerInput = 2;

    public static readonly int[] AllCustomIDs = new int[]
	{
		CameraPlayerInput,
		InteractionPlayerInput
	};
}
