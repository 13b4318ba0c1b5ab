using System;

public sealed class ReplayTrackRecorder
{
    ReplayTrack track;

    uint ticksSinceLastEvent = 0;

    internal ReplayTrackRecorder(ReplayTrack track, uint startTick)
    {
        this.track = track;
        ticksSinceLastEvent = startTick;
        track.Initialize();
    }

    public bool IsInactive { get; private set; }

    public void RecordEvent(ReplayEventType eventType, ushort value)
    {
        // A wait over 255 ticks goes first into Tick events of n * 256 + 255 ticks each (see ReplayTrack.GetTicksToWait).
        while (ticksSinceLastEvent > byte.MaxValue)
        {
            uint tickCount = Math.Min((ticksSinceLastEvent - byte.MaxValue) / 256, byte.MaxValue);
            track.RecordEvent(ReplayEventType.Tick, (byte)tickCount, 0);
            ticksSinceLastEvent -= tickCount * 256 + byte.MaxValue;
        }

        track.RecordEvent(eventType, (byte)ticksSinceLastEvent, value);
        ticksSinceLastEvent = 0;

        if (eventType == ReplayEventType.Despawn)
        {
            IsInactive = true;
        }
    }

    public void Tick()
    {
        ticksSinceLastEvent++;
    }
}
