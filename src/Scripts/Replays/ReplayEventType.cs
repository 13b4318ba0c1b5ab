/// <summary>
/// The type of a replay event, stored as one byte per event in the replay.
/// Tick only waits: its TicksToWait counts in steps of 256 ticks.
/// </summary>
public enum ReplayEventType : byte
{
    Tick = 0,
    Spawn,
    Despawn,
    Move,
    Aim,
    Attack,
    Hack,
    Protect,
    Hull,
    Shield
}
