/*
 * Stores one track's events in 64-slot arrays borrowed from ReplayManager's pool, with event n at
 * array n / 64, slot n % 64. Recording appends events, adding one array at a time; playback reads
 * them back through the scan, peek and wait helpers. Each event carries a wait before it, and
 * Tick-type events expand their stored wait to stored × 256 + 255. Serialization writes a 16-bit
 * event count and leaves the event bytes to ReplayEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class ReplayTrack
{
    const int HeaderByteCount = 4;

    /// <summary>
    /// Reserved as "no track"; ReplayManager rejects it as a track index or allocation amount.
    /// </summary>
    internal const ushort InvalidIndex = ushort.MaxValue;

    List<ReplayEvent[]> eventBatches = new List<ReplayEvent[]>();

    internal ReplayTrack(ushort trackIndex)
    {
        Index = trackIndex;
    }

    internal int EventCount { get; private set; }

    internal ushort Index { get; private set; }

    /// <summary>
    /// Empties the track and borrows one fresh pool array; DeserializeFromBytes calls it before
    /// loading.
    /// </summary>
    internal void Initialize()
    {
        eventBatches.Clear();
        eventBatches.Add(ReplayManager.RequestEventBatch());
        EventCount = 0;
    }

    /// <summary>
    /// Counts the event at firstEventIndex plus the following events with no wait that are not Tick
    /// events, i.e. those sharing one tick. Example: if events 6 and 7 wait 0 and event 8 waits 1,
    /// passing 5 returns 3. Returns 0 past the last event.
    /// </summary>
    internal int ScanTickEventCount(int firstEventIndex)
    {
        if (firstEventIndex >= EventCount)
        {
            return 0;
        }

        int currentEventIndex = firstEventIndex + 1;
        int eventBatchIndex = currentEventIndex % ReplayManager.BatchSize;
        // Subtracting the remainder makes the division exact; index 130 gives slot 2 of array 2.
        int currentBatchIndex = (currentEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        ReplayEvent[] batch = eventBatches[currentBatchIndex];
        while (currentEventIndex < EventCount)
        {
            if (batch[eventBatchIndex].TicksToWait > 0 || batch[eventBatchIndex].EventType == ReplayEventType.Tick)
            {
                break;
            }

            eventBatchIndex++;

            if (eventBatchIndex >= ReplayManager.BatchSize)
            {
                eventBatchIndex = 0;
                currentBatchIndex++;
                batch = eventBatches[currentBatchIndex];
            }

            currentEventIndex++;
        }

        return currentEventIndex - firstEventIndex;
    }

    /// <summary>
    /// Returns the first later index of that type, or startEventIndex itself when none exists, so
    /// callers detect a miss by comparing.
    /// </summary>
    internal int ScanNextEventIndexOfType(ReplayEventType eventType, int startEventIndex)
    {
        if (startEventIndex >= EventCount - 1)
        {
            return startEventIndex;
        }

        int currentEventIndex = startEventIndex + 1;
        int eventBatchIndex = currentEventIndex % ReplayManager.BatchSize;
        int currentBatchIndex = (currentEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        while (currentBatchIndex < eventBatches.Count)
        {
            ReplayEvent[] batch = eventBatches[currentBatchIndex];
            while (eventBatchIndex < ReplayManager.BatchSize && currentEventIndex < EventCount)
            {
                if (batch[eventBatchIndex].EventType == eventType)
                {
                    return currentEventIndex;
                }

                currentEventIndex++;
                eventBatchIndex++;
            }

            eventBatchIndex = 0;
            currentBatchIndex++;
        }

        return startEventIndex;
    }

    /// <summary>
    /// Like ScanNextEventIndexOfType, but finds the first later event of another type, scanning
    /// whole allocated arrays.
    /// </summary>
    internal int ScanNextEventIndexSkippingType(ReplayEventType eventType, int startEventIndex)
    {
        if (startEventIndex >= EventCount - 1)
        {
            return startEventIndex;
        }

        int currentEventIndex = startEventIndex + 1;
        int eventBatchIndex = currentEventIndex % ReplayManager.BatchSize;
        int currentBatchIndex = (currentEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        while (currentBatchIndex < eventBatches.Count)
        {
            ReplayEvent[] batch = eventBatches[currentBatchIndex];
            while (eventBatchIndex < ReplayManager.BatchSize)
            {
                if (batch[eventBatchIndex].EventType != eventType)
                {
                    return currentEventIndex;
                }

                currentEventIndex++;
                eventBatchIndex++;
            }

            eventBatchIndex = 0;
            currentBatchIndex++;
        }

        return startEventIndex;
    }

    /// <summary>
    /// Sums expanded waits after the lower index up to and including the higher, in either argument
    /// order. Example: between 4 and 6, event 5 waiting 2 and a Tick event 6 storing 1 give 2 + 511
    /// = 513.
    /// </summary>
    internal uint GetTicksBetween(int firstEventIndex, int secondEventIndex)
    {
        if (firstEventIndex == secondEventIndex)
        {
            return 0;
        }
        if (firstEventIndex > secondEventIndex)
        {
            int swap = firstEventIndex;
            firstEventIndex = secondEventIndex;
            secondEventIndex = swap;
        }

        uint ticks = 0;
        uint value;
        int currentEventIndex = firstEventIndex + 1;
        int eventBatchIndex = currentEventIndex % ReplayManager.BatchSize;
        int currentBatchIndex = (currentEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        while (currentBatchIndex < eventBatches.Count)
        {
            ReplayEvent[] batch = eventBatches[currentBatchIndex];
            while (eventBatchIndex < ReplayManager.BatchSize)
            {
                ReplayEvent replayEvent = batch[eventBatchIndex];
                value = replayEvent.TicksToWait;
                if (batch[eventBatchIndex].EventType == ReplayEventType.Tick)
                {
                    value *= 256;
                    value += 255;
                }

                ticks += value;

                if (currentEventIndex == secondEventIndex)
                {
                    return ticks;
                }

                currentEventIndex++;
                eventBatchIndex++;
            }

            eventBatchIndex = 0;
            currentBatchIndex++;
        }

        Debug.LogWarning("This should never happen!");
        return 0;
    }

    internal uint GetTicksToWaitAtIndex(int waitEventIndex)
    {
        int eventBatchIndex = waitEventIndex % ReplayManager.BatchSize;
        int currentBatchIndex = (waitEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        ReplayEvent[] batch = eventBatches[currentBatchIndex];
        return GetTicksToWait(ref batch[eventBatchIndex]);
    }

    /// <summary>
    /// Tick events multiply the stored wait by 256 and add 255, so stored 2 means 767 ticks; other
    /// types return it unchanged.
    /// </summary>
    internal uint GetTicksToWait(ref ReplayEvent replayEvent)
    {
        uint value = replayEvent.TicksToWait;
        if (replayEvent.EventType == ReplayEventType.Tick)
        {
            value *= 256;
            value += 255;
        }

        return value;
    }

    internal ReplayEvent PeekEvent(int peekEventIndex)
    {
        int eventBatchIndex = peekEventIndex % ReplayManager.BatchSize;
        int currentBatchIndex = (peekEventIndex - eventBatchIndex) / ReplayManager.BatchSize;
        return eventBatches[currentBatchIndex][eventBatchIndex];
    }

    /// <summary>
    /// Borrows another array when every slot is full; at EventCount 64 with one array, a second is
    /// added and the event goes to its slot 0.
    /// </summary>
    internal void RecordEvent(ReplayEventType eventType, byte ticksToWait, ushort value)
    {
        if (EventCount >= (eventBatches.Count * ReplayManager.BatchSize))
        {
            eventBatches.Add(ReplayManager.RequestEventBatch());
        }

        int eventBatchIndex = EventCount % ReplayManager.BatchSize;
        ReplayEvent[] batch = eventBatches[(EventCount - eventBatchIndex) / ReplayManager.BatchSize];
        batch[eventBatchIndex].Set(eventType, ticksToWait, value);
        EventCount++;
    }

    internal int ComputeSerializedSize()
    {
        return HeaderByteCount + ReplayEvent.ComputeSerializedTrackSize(EventCount);
    }

    /// <summary>
    /// The count is written as 16 bits to match the ToUInt16 read in DeserializeFromBytes;
    /// ReplayEvent returns the offset after the events.
    /// </summary>
    internal int SerializeToBytes(byte[] bytes, int startByteIndex)
    {
        int currentByteIndex = startByteIndex;
        byte[] eventCountBytes = BitConverter.GetBytes((ushort)EventCount);
        for (var i = 0; i < eventCountBytes.Length; i++)
        {
            bytes[currentByteIndex++] = eventCountBytes[i];
        }

        return ReplayEvent.SerializeToBytes(bytes, currentByteIndex, eventBatches, EventCount);
    }

    /// <summary>
    /// Returns the offset just past this track so the next track continues there; an empty track
    /// consumes only its two count bytes.
    /// </summary>
    internal int DeserializeFromBytes(byte[] bytes, int startByteIndex)
    {
        int currentByteIndex = startByteIndex;
        Initialize();

        EventCount = BitConverter.ToUInt16(bytes, currentByteIndex);
        currentByteIndex += 2;

        if (EventCount == 0)
        {
            return currentByteIndex;
        }

        return ReplayEvent.DeserializeFromBytes(eventBatches, EventCount, bytes, currentByteIndex);
    }
}
