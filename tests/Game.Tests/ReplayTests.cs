using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ReplayTests
{
    const float TickSeconds = 0.05f;

    static void RunToTick(uint tick)
    {
        while (ReplayManager.TickCount < tick)
        {
            EngineLoop.RunFrame(TickSeconds * (tick - ReplayManager.TickCount));
        }
    }

    static void StartManager()
    {
        EngineLoop.Reset();
        new GameObject("ReplayManager").AddComponent<ReplayManager>();
        EngineLoop.RunFrame(0f);
    }

    // Records through BattleReplay as a battle does and returns the uncompressed replay body and where its tracks start.
    static byte[] Record(int buildingCount, int unitCount, (uint tick, ushort track, ReplayEventType type, ushort value)[] battle, out int tracksStart)
    {
        var buildings = new List<Building>();
        var units = new List<Unit>();
        for (int i = 0; i < buildingCount; i++)
        {
            buildings.Add(Building.Create(new BuildingTemplate()));
            buildings[i].View = new GameObject("Building" + i);
        }
        for (int i = 0; i < unitCount; i++)
        {
            units.Add(Unit.Create(new UnitTemplate()));
            units[i].View = new GameObject("Unit" + i);
        }
        BattleReplay.PrepareRecording(buildings, units);
        BattleReplay.BeginRecording("battle");
        units.ForEach(BattleReplay.IncludeInRecording);
        foreach (var e in battle)
        {
            RunToTick(e.tick);
            ReplayManager.RecordEvent(e.track, e.type, e.value);
        }
        RunToTick(battle.Last().tick + 3);
        byte[] replay = BattleReplay.EndRecording(true);
        tracksStart = buildingCount * 76 + unitCount * 80; // the descriptors
        return ByteTools.Decompress(replay, 4, ByteTools.CompressionMethod.LZF);
    }

    [Fact]
    public void RecordedBattlePlaysBackTheSameEventsAtTheSameTicks()
    {
        StartManager();
        ushort turretAim = SpaceQuantizer.QuantizeOrientation(20f, 270f);
        ushort unitAim = SpaceQuantizer.QuantizeOrientation(0f, 45f);
        ushort arrival = SpaceQuantizer.QuantizePosition(new Vector3(-35f, 0f, 62f));
        ushort impact = SpaceQuantizer.QuantizeDirection(new Vector3(0.6f, 0f, -0.8f));
        var battle = new (uint tick, ushort track, ReplayEventType type, ushort value)[]
        {
            (0, 2, ReplayEventType.Spawn, 0),
            (12, 0, ReplayEventType.Aim, turretAim),
            (12, 0, ReplayEventType.Attack, 2),
            (14, 2, ReplayEventType.Shield, 30),
            (40, 2, ReplayEventType.Move, arrival),
            (40, 2, ReplayEventType.Hull, 80),
            (45, 2, ReplayEventType.Aim, unitAim),
            (45, 2, ReplayEventType.Attack, 0),
            (47, 0, ReplayEventType.Protect, impact),
            (60, 1, ReplayEventType.Hack, 2),
            (400, 0, ReplayEventType.Hull, 150),
            (402, 2, ReplayEventType.Despawn, 0),
        };
        int tracksStart;
        byte[] bytes = Record(2, 1, battle, out tracksStart);

        ReplayManager.PlaybackStart("battle");
        ReplayTrackPlayer[] players = ReplayManager.AllocateTrackPlayers(3);
        ReplayManager.DeserializeTracksFromBytes(bytes, tracksStart);
        var played = new List<(uint tick, ushort track, ReplayEventType type, ushort value)>();
        for (ushort i = 0; i < players.Length; i++)
        {
            ushort track = i;
            Action<ReplayEventType, ushort> log = (type, value) => played.Add((ReplayManager.TickCount, track, type, value));
            // Moves and aims start ahead: they arrive after their duration.
            Func<float, uint> arrivalTick = duration => ReplayManager.TickCount + (uint)Mathf.RoundToInt(duration / TickSeconds);
            players[i].OnSpawn += () => log(ReplayEventType.Spawn, 0);
            players[i].OnDespawn += () => log(ReplayEventType.Despawn, 0);
            players[i].OnMove += (duration, position) => played.Add((arrivalTick(duration), track, ReplayEventType.Move, SpaceQuantizer.QuantizePosition(position)));
            players[i].OnAim += (duration, pitch, yaw) => played.Add((arrivalTick(duration), track, ReplayEventType.Aim, SpaceQuantizer.QuantizeOrientation(pitch, yaw)));
            players[i].OnAttack += value => log(ReplayEventType.Attack, value);
            players[i].OnHack += value => log(ReplayEventType.Hack, value);
            players[i].OnProtect += direction => log(ReplayEventType.Protect, SpaceQuantizer.QuantizeDirection(direction));
            players[i].OnHull += value => log(ReplayEventType.Hull, value);
            players[i].OnShield += value => log(ReplayEventType.Shield, value);
        }
        var frame = new System.Diagnostics.Stopwatch();
        while (ReplayManager.IsActive())
        {
            frame.Restart();
            EngineLoop.RunFrame(1f);
        }

        // the frame in which the playback ends does not spin on its stopped timer
        Assert.InRange(frame.ElapsedMilliseconds, 0, 250);
        Assert.Equal(battle.OrderBy(e => e).ToArray(), played.OrderBy(e => e).ToArray());
        Assert.All(players, player => Assert.True(player.IsInactive));
    }

    [Fact]
    public void PlaybackStoppedMidwayLeavesNoPlayerToTheNextPlayback()
    {
        StartManager();
        int longStart, shortStart;
        byte[] longBattle = Record(2, 0, new (uint, ushort, ReplayEventType, ushort)[] { (5, 0, ReplayEventType.Hull, 7), (300, 1, ReplayEventType.Hull, 5) }, out longStart);
        byte[] shortBattle = Record(1, 0, new (uint, ushort, ReplayEventType, ushort)[] { (5, 0, ReplayEventType.Hull, 7) }, out shortStart);
        ReplayManager.PlaybackStart("long");
        ReplayManager.AllocateTrackPlayers(2);
        ReplayManager.DeserializeTracksFromBytes(longBattle, longStart);
        RunToTick(20);
        ReplayManager.PlaybackStop();

        ReplayManager.PlaybackStart("short");
        ReplayManager.AllocateTrackPlayers(1);
        ReplayManager.DeserializeTracksFromBytes(shortBattle, shortStart);
        for (int i = 0; i < 5 && ReplayManager.IsActive(); i++)
        {
            EngineLoop.RunFrame(1f);
        }
        Assert.False(ReplayManager.IsActive(), "the stopped playback's players still play");
    }

    [Fact]
    public void WaitOver255TicksIsStoredThroughATickEvent()
    {
        StartManager();
        int tracksStart;
        byte[] bytes = Record(1, 0, new (uint, ushort, ReplayEventType, ushort)[] { (300, 0, ReplayEventType.Hull, 7) }, out tracksStart);

        // version, track count, then the track: event count and events of value, type, ticks to wait
        Assert.Equal(2, BitConverter.ToUInt16(bytes, tracksStart + 4));
        Assert.Equal(new byte[] { 0, 0, (byte)ReplayEventType.Tick, 0, 7, 0, (byte)ReplayEventType.Hull, 300 - 255 }, bytes.Skip(tracksStart + 6).Take(8).ToArray());
    }

    [Fact]
    public void QuantizedValuesComeBackWithinAQuantum()
    {
        Vector3 position = SpaceQuantizer.DequantizePosition(SpaceQuantizer.QuantizePosition(new Vector3(-107.3f, 5f, 88.8f)));
        Assert.InRange(position.x, -107.3f - 0.5f, -107.3f + 0.5f);
        Assert.InRange(position.z, 88.8f - 0.5f, 88.8f + 0.5f);

        float pitch, yaw;
        SpaceQuantizer.DequantizeOrientation(SpaceQuantizer.QuantizeOrientation(350.3f, 123.4f), out pitch, out yaw);
        Assert.InRange(pitch, 350.3f - 0.71f, 350.3f + 0.71f);
        Assert.InRange(yaw, 123.4f - 0.71f, 123.4f + 0.71f);

        Vector3 direction = new Vector3(-0.48f, 0.36f, 0.8f).normalized;
        Vector3 decoded = SpaceQuantizer.DequantizeDirection(SpaceQuantizer.QuantizeDirection(direction));
        Assert.True(Vector3.Dot(direction, decoded) > Mathf.Cos(1.5f * Mathf.Deg2Rad));
    }
}
