/// <summary>
/// Defines different ID's for the input system to use.
/// </summary>
public static class ModuleLaneID
{
    public const int Default = 0;

    public const int Custom1 = 1;

    /// <summary>
    /// Excludes Default, so iterating it visits only custom lanes.
    /// </summary>
    public static readonly int[] AllCustomIDs = new int[]
	{
		Custom1,
	};
}
