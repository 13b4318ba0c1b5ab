/*
 * Runs a tick-based replay system. In Recording mode it routes events to per-track recorders; in
 * Playback mode it ticks track players. The shared tick counter advances once per 50 ms of scaled
 * frame time, driven from LateUpdate. The static start and stop methods switch the mode, reset the
 * tick state and enable or disable the instance stored in Awake, so Awake must run before any of
 * them. Tracks and event arrays come from pools that persist across sessions, and recorders and
 * players stay index-aligned with the track pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ReplayManager : MonoBehaviour
{
    internal const uint TickDuration = 50; // ms per tick

    /// <summary>
    /// Events per pooled array; tracks find event n in array n / 64, slot n % 64.
    /// </summary>
    internal const int BatchSize = 64;

    const int PoolIncrement = 8;

    /// <summary>
    /// Header written by SerializeTracksToBytes: a 16-bit format version plus the 16-bit track
    /// count.
    /// </summary>
    const int HeaderByteCount = 4;

    public enum ReplayMode
    {
        Idle,
        Recording,
        Playback
    }

    public static ReplayMode Mode { get; private set; }

    public static uint TickCount { get { return currentTick; } }

    public static event Action OnPlaybackStop;

    /// <summary>
    /// Milliseconds of scaled time since the last tick; LateUpdate carries the remainder into the
    /// next frame.
    /// </summary>
    static uint timeSinceLastTick = 0;

    static uint currentTick = 0;

    static int usedEventBatchPoolCount = 0;

    /// <summary>
    /// Tracks in use this session: the bound for valid track indices and also the next free
    /// position in the track pool.
    /// </summary>
    static ushort trackCount = 0;

    /// <summary>
    /// Access event batches through the manager solely, to ensure pool is resetted properly.
    /// </summary>
    static List<ReplayEvent[]> eventBatchPool = new List<ReplayEvent[]>();

    /// <summary>
    /// Tracks are reused across sessions; each track's Index equals its position here.
    /// </summary>
    static List<ReplayTrack> trackPool = new List<ReplayTrack>();

    /// <summary>
    /// allRecorders keeps one recorder per used track, so a track index maps straight to its
    /// recorder, while activeRecorders shrinks as recorders report inactive; the player lists below
    /// work the same way.
    /// </summary>
    static List<ReplayTrackRecorder> allRecorders = new List<ReplayTrackRecorder>();

    static List<ReplayTrackRecorder> activeRecorders = new List<ReplayTrackRecorder>();

    static List<ReplayTrackPlayer> allPlayers = new List<ReplayTrackPlayer>();

    static List<ReplayTrackPlayer> activePlayers = new List<ReplayTrackPlayer>();

    static List<int> deactivationIndices = new List<int>();

    static ReplayManager activeInstance = null;

    /// <summary>
    /// Resets ticks, rewinds the event array pool and drops all recorders and players so track
    /// indices restart at zero; replayID is not read.
    /// </summary>
    public static void RecordingStart(string replayID)
    {
        Mode = ReplayMode.Recording;

        timeSinceLastTick = 0;
        currentTick = 0;

        ClearEventBatches();
        
        allRecorders.Clear();
        activeRecorders.Clear();
        allPlayers.Clear();
        activePlayers.Clear();
        trackCount = 0;

        activeInstance.enabled = true;
    }

    public static void RecordingStop()
    {
        activeInstance.enabled = false;

        RecordingUpdate(); // one last (empty) update to finalize the last event in the track

        Mode = ReplayMode.Idle;
        currentTick = 0;
    }

    /// <summary>
    /// Returns amount recorders bound to the next unused tracks, or null outside Recording mode or
    /// for 0 or InvalidIndex. Example: with trackCount 3 and amount 2, tracks 3 and 4 are ensured,
    /// recorders are created for them starting at the current tick, the array holds allRecorders[3]
    /// and [4], and trackCount becomes 5.
    /// </summary>
    public static ReplayTrackRecorder[] AllocateTrackRecorders(ushort amount)
    {
        if (Mode != ReplayMode.Recording)
        {
            Debug.LogWarning("Track recorders must not be allocated outside of record mode!");
            return null;
        }

        if (amount == 0 || amount == ReplayTrack.InvalidIndex)
        {
            Debug.LogWarning("Invalid amount of track recorders to allocate: " + amount);
            return null;
        }

        AllocateTracks(amount);
        ReplayTrackRecorder[] recorders = new ReplayTrackRecorder[amount];
        ReplayTrackRecorder recorder;
        ushort trackPoolIndex = trackCount;
        int requiredAmount = amount + trackCount - allRecorders.Count;
        while (requiredAmount-- > 0)
        {
            recorder = new ReplayTrackRecorder(trackPool[trackPoolIndex++], currentTick);
            allRecorders.Add(recorder);
            activeRecorders.Add(recorder);
        }

        for (var i = 0; i < amount; i++)
        {
            recorders[i] = allRecorders[trackCount++];
        }

        return recorders;
    }

    public static void RecordEvent(ushort trackIndex, ReplayEventType eventType, ushort value)
    {
        if (Mode != ReplayMode.Recording)
        {
            Debug.LogWarning("Replay events must not be recorded outside of record mode! Dropping event of type " + eventType + ".");
            return;
        }

        if (trackIndex == ReplayTrack.InvalidIndex || trackIndex >= trackCount)
        {
            Debug.LogWarning("The track index #" + trackIndex + " is invalid! Dropping event of type " + eventType + ".");
            return;
        }

        ReplayTrackRecorder recorder = allRecorders[trackIndex];
        recorder.RecordEvent(eventType, value);
    }

    public static void PlaybackStart(string replayID)
    {
        Mode = ReplayMode.Playback;

        allRecorders.Clear();
        allPlayers.Clear();
        activePlayers.Clear();
        trackCount = 0;

        timeSinceLastTick = 0;
        currentTick = 0;

        activeInstance.enabled = true;
    }

    public static void PlaybackStop()
    {
        activeInstance.enabled = false;
        Mode = ReplayMode.Idle;
        trackCount = 0;
        timeSinceLastTick = 0;
        currentTick = 0;
        Time.timeScale = 1;

        if (OnPlaybackStop != null)
        {
            OnPlaybackStop();
        }
    }

    /// <summary>
    /// Mirror of AllocateTrackRecorders, binding players to the next unused tracks.
    /// </summary>
    public static ReplayTrackPlayer[] AllocateTrackPlayers(ushort amount)
    {
        if (Mode != ReplayMode.Playback)
        {
            Debug.LogWarning("Track players must not be allocated outside of playback mode!");
            return null;
        }

        if (amount == 0 || amount == ReplayTrack.InvalidIndex)
        {
            Debug.LogWarning("Invalid amount of track players to allocate: " + amount);
            return null;
        }

        AllocateTracks(amount);
        ReplayTrackPlayer[] players = new ReplayTrackPlayer[amount];
        ReplayTrackPlayer player;
        ushort trackPoolIndex = trackCount;
        int requiredAmount = amount + trackCount - allPlayers.Count;
        while (requiredAmount-- > 0)
        {
            player = new ReplayTrackPlayer(trackPool[trackPoolIndex++]);
            allPlayers.Add(player);
            activePlayers.Add(player);
        }

        for (var i = 0; i < amount; i++)
        {
            players[i] = allPlayers[trackCount++];
        }

        return players;
    }

    /// <summary>
    /// Speed works through Unity's time scale, which scales Time.deltaTime; at 2, LateUpdate
    /// accumulates milliseconds twice as fast and ticks twice as often.
    /// </summary>
    public static void SetPlaybackSpeed(float value)
    {
        if (value <= 0)
        {
            Debug.LogWarning("The repaly playback speed of " + value + " is invalid! Setting to default 1.");
            value = 1;
        }
        Time.timeScale = value;
    }

    /// <summary>
    /// Buffer size needed by SerializeTracksToBytes: the header plus each in-use track's own size.
    /// </summary>
    public static int ComputeReplayEventDataSize()
    {
        int fullSize = HeaderByteCount;

        for (var i = 0; i < trackCount; i++)
        {
            ReplayTrack track = trackPool[i];
            fullSize += track.ComputeSerializedSize();
        }

        return fullSize;
    }

    /// <summary>
    /// Writes version 1 and the track count, then each track appends at the offset the previous one
    /// returned. BitConverter uses the machine's byte order.
    /// </summary>
    public static void SerializeTracksToBytes(byte[] bytes, int startByteIndex)
    {
        byte[] tempBytes;

        int currentByteIndex = startByteIndex;
        ushort replayFormatVersion = 1;
        tempBytes = BitConverter.GetBytes(replayFormatVersion);
        Buffer.BlockCopy(tempBytes, 0, bytes, currentByteIndex, tempBytes.Length);
        currentByteIndex += tempBytes.Length;
        tempBytes = BitConverter.GetBytes(trackCount);
        Buffer.BlockCopy(tempBytes, 0, bytes, currentByteIndex, tempBytes.Length);
        currentByteIndex += tempBytes.Length;

        for (var i = 0; i < trackCount; i++)
        {
            ReplayTrack track = trackPool[i];
            currentByteIndex = track.SerializeToBytes(bytes, currentByteIndex);
        }
    }

    /// <summary>
    /// Reads the header from SerializeTracksToBytes; version 0 or a zero track count stops playback
    /// with an on-screen alert. Otherwise it fills the first amount pooled tracks in order and
    /// starts one player per track. It indexes trackPool and allPlayers directly, so at least
    /// amount players must already be allocated.
    /// </summary>
    public static void DeserializeTracksFromBytes(byte[] bytes, int startByteIndex)
    {
        Debug.Log("Replay byte count: " + (bytes.Length - startByteIndex));
        int currentByteIndex = startByteIndex;

        ushort replayFormatVersion = BitConverter.ToUInt16(bytes, currentByteIndex);
        currentByteIndex += 2;
        if (replayFormatVersion < 1)
        {
            PlaybackStop();
            OnscreenMessages.ActiveInstance.Enqueue("The replay header version " + replayFormatVersion + " is invalid!", OnscreenMessages.ActiveInstance.alertColor, true);
            Debug.LogWarning("The replay header version " + replayFormatVersion + " is invalid!");
            return;
        }

        ushort amount = BitConverter.ToUInt16(bytes, currentByteIndex);
        currentByteIndex += 2;
        if (amount == 0)
        {
            PlaybackStop();
            OnscreenMessages.ActiveInstance.Enqueue("The replay track count " + amount + " is invalid!", OnscreenMessages.ActiveInstance.alertColor, true);
            Debug.LogWarning("The replay track count " + amount + " is invalid!");
            return;
        }

        for (var i = 0; i < amount; i++)
        {
            ReplayTrack track = trackPool[i];
            currentByteIndex = track.DeserializeFromBytes(bytes, currentByteIndex);
        }

        trackCount = amount;
        for (var i = 0; i < amount; i++)
        {
            allPlayers[i].StartPlayback();
        }
    }

    public static bool IsActive()
    {
        return Mode != ReplayMode.Idle;
    }

    /// <summary>
    /// Seconds elapsed; e.g. tick 40 gives 40 × 50 = 2000 ms, so 2.0.
    /// </summary>
    public static float GetTime()
    {
        return (float)(currentTick * TickDuration) * 0.001f;
    }

    /// <summary>
    /// Ensures at least amount tracks lie past trackCount. Example: pool 5, trackCount 3, amount 4
    /// leaves 2 free, so tracks 5 and 6 are added.
    /// </summary>
    static void AllocateTracks(ushort amount)
    {
        int availableTrackCount = trackPool.Count - trackCount;
        if (amount <= availableTrackCount)
        {
            return;
        }

        int requiredAmount = amount - availableTrackCount;
        ushort trackPoolIndex = (ushort)trackPool.Count;
        while (requiredAmount-- > 0)
        {
            ReplayTrack track = new ReplayTrack(trackPoolIndex++);
            trackPool.Add(track);
        }
    }

    void Awake()
    {
        activeInstance = this;
    }

    void LateUpdate()
    {
        if (Mode == ReplayMode.Idle)
        {
            return;
        }

        timeSinceLastTick += (uint)(1000f * Time.deltaTime);
        // A long frame can run several ticks: 120 ms ticks at 120 and 70 and keeps 20. The
        // comparison is strict, so exactly 50 ms waits a frame. If PlaybackUpdate stops playback,
        // the accumulator resets to 0 and this loop ends.
        while (timeSinceLastTick > TickDuration)
        {
            timeSinceLastTick -= TickDuration;
            switch (Mode)
            {
                case ReplayMode.Recording:
                    RecordingUpdate();
                    break;
                case ReplayMode.Playback:
                    PlaybackUpdate();
                    break;
                case ReplayMode.Idle:
                    break;
                default:
                    Debug.LogError("Invalid replay manager mode change " + Mode + "!");
                    return;
            }
        }
    }

    /// <summary>
    /// Drops recorders that report inactive, ticks the rest, then advances the shared tick.
    /// </summary>
    static void RecordingUpdate()
    {
        for (var i = 0; i < activeRecorders.Count; i++)
        {
            ReplayTrackRecorder recorder = activeRecorders[i];
            if (recorder.IsInactive)
            {
                deactivationIndices.Add(i);
            }
        }

        // Indices were collected in ascending order, so removing from the end keeps earlier ones
        // valid; for 1 and 3, slot 3 goes first.
        int index = deactivationIndices.Count;
        while (index-- > 0)
        {
            activeRecorders.RemoveAt(deactivationIndices[index]);
        }

        deactivationIndices.Clear();
        foreach (ReplayTrackRecorder recorder in activeRecorders)
        {
            recorder.Tick();
        }

        currentTick++;
    }

    /// <summary>
    /// Like RecordingUpdate, but when no player remains it stops playback instead and does not
    /// advance the tick.
    /// </summary>
    static void PlaybackUpdate()
    {
        for (var i = 0; i < activePlayers.Count; i++)
        {
            ReplayTrackPlayer player = activePlayers[i];
            if (player.IsInactive)
            {
                deactivationIndices.Add(i);
            }
        }

        int index = deactivationIndices.Count;
        while (index-- > 0)
        {
            activePlayers.RemoveAt(deactivationIndices[index]);
        }

        deactivationIndices.Clear();

        if (activePlayers.Count <= 0)
        {
            PlaybackStop();
            return;
        }

        foreach (ReplayTrackPlayer player in activePlayers)
        {
            player.Tick();
        }

        currentTick++;
    }

    /// <summary>
    /// Hands arrays out in order, adding eight 64-slot arrays once all are used; only
    /// ClearEventBatches takes them back, all at once.
    /// </summary>
    internal static ReplayEvent[] RequestEventBatch()
    {
        if (usedEventBatchPoolCount >= eventBatchPool.Count)
        {
            int amount = PoolIncrement;
            while (amount-- > 0)
            {
                eventBatchPool.Add(new ReplayEvent[BatchSize]);
            }
        }

        ReplayEvent[] batch = eventBatchPool[usedEventBatchPoolCount];
        usedEventBatchPoolCount++;
        return batch;
    }

    /// <summary>
    /// Zeroes every array, replaces null ones and rewinds the hand-out count so arrays are reused
    /// from the start.
    /// </summary>
    static void ClearEventBatches()
    {
        for (var i = 0; i < eventBatchPool.Count; i++)
        {
            if (eventBatchPool[i] == null)
            {
                Debug.LogWarning("Invalid replay event batch found! Fixing.");
                eventBatchPool[i] = new ReplayEvent[BatchSize];
            }
            else
            {
                Array.Clear(eventBatchPool[i], 0, BatchSize);
            }
        }
        usedEventBatchPoolCount = 0;
    }
}
