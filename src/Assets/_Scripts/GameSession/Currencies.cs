/// <summary>
/// The currencies of the game. The values are bit flags: the server sends them as ints and
/// build_status holds the ones already paid for the next level.
/// </summary>
public enum Currencies
{
    None = 0,
    Premium = 1,
    Iron = 2,
    Banana = 4,
    Oxygen = 8,
    Energy = 16
}
