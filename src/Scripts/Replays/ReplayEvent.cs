/*
 * Packs replay events into fixed four-byte records and reads them back. Events are held in a list
 * of batch arrays of ReplayManager.BatchSize each. A record is the two-byte Value in
 * BitConverter's platform byte order, then the EventType byte, then TicksToWait. Callers size the
 * buffer with ComputeSerializedTrackSize and continue from the returned byte index. Deserialising
 * reuses, replaces or requests batches from ReplayManager so the list has room before any record
 * is copied.
 */
using System;
using System.Collections.Generic;

internal struct ReplayEvent
{
    const int EventByteCount = 4;

    internal ReplayEventType EventType { get; private set; }

    internal byte TicksToWait { get; private set; }

    internal ushort Value { get; private set; }

    /// <summary>
    /// The properties have private setters, so code outside the struct fills an event through Set.
    /// </summary>
    internal void Set(ReplayEventType eventType, byte ticksToWait, ushort value)
    {
        EventType = eventType;
        TicksToWait = ticksToWait;
        Value = value;
    }

    /// <summary>
    /// For example, 150 events need 600 bytes.
    /// </summary>
    internal static int ComputeSerializedTrackSize(int totalEventCount)
    {
        return totalEventCount * EventByteCount;
    }

    internal static int SerializeToBytes(byte[] bytes, int startByteIndex, List<ReplayEvent[]> eventBatches, int totalEventCount)
    {
        // Example with a BatchSize of 64: 150 events give a remainder of 22, two full batches and
        // three batches in total. 128 events give a remainder of 0 and two batches.
        int amountInLastBatch = totalEventCount % ReplayManager.BatchSize;
        int fullBatchCount = (totalEventCount - amountInLastBatch) / ReplayManager.BatchSize;
        int totalBatchesCount;
        if ((amountInLastBatch > 0) && (amountInLastBatch < ReplayManager.BatchSize))
        {
            totalBatchesCount = fullBatchCount + 1;
        }
        else
        {
            totalBatchesCount = fullBatchCount;
        }
        int currentByteIndex = startByteIndex;
        byte[] eventValueBytes;
        int i;
        for (i = 0; i < fullBatchCount; i++)
        {
            ReplayEvent[] batch = eventBatches[i];
            for (var u = 0; u < ReplayManager.BatchSize; u++)
            {
                eventValueBytes = BitConverter.GetBytes(batch[u].Value);
                for (var v = 0; v < eventValueBytes.Length; v++)
                {
                    bytes[currentByteIndex++] = eventValueBytes[v];
                }
                // The enum value is written as a single byte.
                bytes[currentByteIndex++] = (byte)batch[u].EventType;
                bytes[currentByteIndex++] = batch[u].TicksToWait;
            }
        }

        if (i < totalBatchesCount)
        {
            ReplayEvent[] batch = eventBatches[i];
            for (var u = 0; u < amountInLastBatch; u++)
            {
                eventValueBytes = BitConverter.GetBytes(batch[u].Value);
                for (var v = 0; v < eventValueBytes.Length; v++)
                {
                    bytes[currentByteIndex++] = eventValueBytes[v];
                }
                bytes[currentByteIndex++] = (byte)batch[u].EventType;
                bytes[currentByteIndex++] = batch[u].TicksToWait;
            }
        }

        // The returned index points just past the last byte written.
        return currentByteIndex;
    }

    internal static int DeserializeFromBytes(List<ReplayEvent[]> eventBatches, int totalEventCount, byte[] bytes, int startByteIndex)
    {
        int amountInLastBatch = totalEventCount % ReplayManager.BatchSize;
        int fullBatchCount;
        int totalBatchesCount;
        int currentByteIndex = startByteIndex;
        // A remainder of division by BatchSize is smaller than BatchSize, so one batch beyond the
        // full ones is prepared. With 128 events and a BatchSize of 64, that makes three batches,
        // and the last one is cleared and left empty.
        if (amountInLastBatch < ReplayManager.BatchSize)
        {
            fullBatchCount = (totalEventCount - amountInLastBatch) / ReplayManager.BatchSize;
            totalBatchesCount = fullBatchCount + 1;
        }
        else
        {
            fullBatchCount = totalEventCount / ReplayManager.BatchSize;
            totalBatchesCount = fullBatchCount;
        }

        int i;
        for (i = 0; i < totalBatchesCount; i++)
        {
            // Missing batches are requested from ReplayManager, null ones are replaced with a
            // warning, and existing ones are zeroed.
            if (i >= eventBatches.Count)
            {
                ReplayEvent[] batch = ReplayManager.RequestEventBatch();
                eventBatches.Add(batch);
            }
            else if (eventBatches[i] == null)
            {
                UnityEngine.Debug.LogWarning("Invalid replay event batch found! Fixing.");
                ReplayEvent[] batch = ReplayManager.RequestEventBatch();
                eventBatches[i] = batch;
            }
            else
            {
                Array.Clear(eventBatches[i], 0, ReplayManager.BatchSize);
            }
        }

        // Batches beyond the needed count stay in the list but are zeroed, so no stale events
        // remain.
        for (; i < eventBatches.Count; i++)
        {
            Array.Clear(eventBatches[i], 0, ReplayManager.BatchSize);
        }

        for (i = 0; i < fullBatchCount; i++)
        {
            ReplayEvent[] batch = eventBatches[i];
            for (var u = 0; u < ReplayManager.BatchSize; u++)
            {
                // Assigning through batch[u] changes the array element itself, because elements of
                // a struct array are variables; a copied struct would lose the write.
                batch[u].Value = BitConverter.ToUInt16(bytes, currentByteIndex);
                currentByteIndex += 2;
                batch[u].EventType = (ReplayEventType)bytes[currentByteIndex++];
                batch[u].TicksToWait = bytes[currentByteIndex++];
            }
        }

        if (i < totalBatchesCount)
        {
            ReplayEvent[] batch = eventBatches[i];
            for (var u = 0; u < amountInLastBatch; u++)
            {
                batch[u].Value = BitConverter.ToUInt16(bytes, currentByteIndex);
                currentByteIndex += 2;
                batch[u].EventType = (ReplayEventType)bytes[currentByteIndex++];
                batch[u].TicksToWait = bytes[currentByteIndex++];
            }
        }

        // The returned index points just past the last record read.
        return currentByteIndex;
    }
}
