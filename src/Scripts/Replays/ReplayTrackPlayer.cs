using System;
using UnityEngine;

public sealed class ReplayTrackPlayer
{
    const float TickSeconds = ReplayManager.TickDuration * 0.001f;

    ReplayTrack track;

    int eventIndex = 0;

    uint ticksToWait = 0;

    bool started = false;

    internal ReplayTrackPlayer(ReplayTrack track)
    {
        this.track = track;
    }

    public event Action OnSpawn;

    public event Action OnDespawn;

    public event Action<float, Vector3> OnMove;

    public event Action<float, float, float> OnAim;

    public event Action<ushort> OnAttack;

    public event Action<ushort> OnHack;

    public event Action<Vector3> OnProtect;

    public event Action<ushort> OnHull;

    public event Action<ushort> OnShield;

    public bool IsInactive { get { return eventIndex >= track.EventCount; } }

    public void StartPlayback()
    {
        eventIndex = 0;
        ticksToWait = track.EventCount > 0 ? track.GetTicksToWaitAtIndex(0) : 0;
        started = false;
    }

    public void Tick()
    {
        if (IsInactive)
        {
            return;
        }

        if (!started)
        {
            started = true;
            PlayAhead(-1);
        }

        while (ticksToWait == 0 && eventIndex < track.EventCount)
        {
            int count = track.ScanTickEventCount(eventIndex);
            while (count-- > 0)
            {
                PlayEvent(eventIndex++);
            }

            if (track.PeekEvent(eventIndex - 1).EventType != ReplayEventType.Tick)
            {
                PlayAhead(eventIndex - 1);
            }

            if (eventIndex < track.EventCount)
            {
                ticksToWait = track.GetTicksToWaitAtIndex(eventIndex);
            }
        }

        if (ticksToWait > 0)
        {
            ticksToWait--;
        }
    }

    void PlayEvent(int index)
    {
        ReplayEvent replayEvent = track.PeekEvent(index);
        switch (replayEvent.EventType)
        {
            case ReplayEventType.Spawn:
                if (OnSpawn != null) OnSpawn();
                break;
            case ReplayEventType.Despawn:
                if (OnDespawn != null) OnDespawn();
                break;
            case ReplayEventType.Attack:
                if (OnAttack != null) OnAttack(replayEvent.Value);
                break;
            case ReplayEventType.Hack:
                if (OnHack != null) OnHack(replayEvent.Value);
                break;
            case ReplayEventType.Protect:
                if (OnProtect != null) OnProtect(SpaceQuantizer.DequantizeDirection(replayEvent.Value));
                break;
            case ReplayEventType.Hull:
                if (OnHull != null) OnHull(replayEvent.Value);
                break;
            case ReplayEventType.Shield:
                if (OnShield != null) OnShield(replayEvent.Value);
                break;
        }
    }

    // Moves and aims are recorded on arrival: they start right after the events of the tick before (index is its last one; -1 is the start).
    void PlayAhead(int index)
    {
        int nextIndex = track.ScanNextEventIndexSkippingType(ReplayEventType.Tick, index);
        if (nextIndex == index)
        {
            return;
        }

        float duration = track.GetTicksBetween(index, nextIndex) * TickSeconds;
        int count = track.ScanTickEventCount(nextIndex);
        while (count-- > 0)
        {
            ReplayEvent nextEvent = track.PeekEvent(nextIndex++);
            if (nextEvent.EventType == ReplayEventType.Move)
            {
                if (OnMove != null) OnMove(duration, SpaceQuantizer.DequantizePosition(nextEvent.Value));
            }
            else if (nextEvent.EventType == ReplayEventType.Aim)
            {
                float pitch, yaw;
                SpaceQuantizer.DequantizeOrientation(nextEvent.Value, out pitch, out yaw);
                if (OnAim != null) OnAim(duration, pitch, yaw);
            }
        }
    }
}
