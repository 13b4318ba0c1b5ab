/*
 * Records a battle into a byte array and plays such a replay back from server data, keeping the
 * state of one session in shared static lists and dictionaries. Recording runs PrepareRecording,
 * then BeginRecording, then IncludeInRecording per deployed unit, then EndRecording.
 * BeginRecording gives buildings the first track indices and units the next ones, and EndRecording
 * writes a 4-byte header, the descriptors and the ReplayManager track data, optionally
 * LZF-compressed. Playback sends a request in BeginReplay and, in ReplayPlaybackCallback, parses
 * the same layout, rebuilds the opponent base and attacking units and binds each to a track
 * player. OnPlaybackStop tears that state down again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

// This static class is responsible for replays of battles.
public static class BattleReplay
{
    /// <summary>
    /// Starting state of one building as read back from a replay, in the order its fields are
    /// serialized: four ints, two floats, then the property floats.
    /// </summary>
    private struct BuildingDescriptor
    {
        public int ID;
        public int TemplateID;
        public int ResourceAmount;
        public int CellIndex;
        public float Pitch;
        public float Yaw;
        public float[] Properties;
    }
        
    /// <summary>
    /// Starting state of one attacking unit. During recording only HullStrength, LocalStart and Yaw
    /// are filled here; the ID, template and properties are read from the live unit at
    /// serialization time.
    /// </summary>
    private struct UnitDescriptor
    {
        public int ID;
        public int TemplateID;
        public int HullStrength;
        public Vector3 LocalStart;
        public float Yaw;
        public float[] Properties;
    }
        
    /// <summary>
    /// Header bytes: version and compression mode, property count, building count, offence count.
    /// </summary>
    private const int HeaderByteCount = 4;
    /// <summary>
    /// Fixed size reserved per building: the four ints and two floats take 24 bytes, leaving 52
    /// bytes, which is room for 13 four-byte properties.
    /// </summary>
    private const int BuildingDescriptorByteCount = 76;
    /// <summary>
    /// Fixed size reserved per unit: three ints and four floats take 28 bytes, leaving 52 bytes,
    /// which is room for 13 four-byte properties.
    /// </summary>
    private const int UnitDescriptorByteCount = 80;
    private const byte Version = 1;
    /// <summary>
    /// The compression mode lives in the top two bits of header byte 0, and the version lives in
    /// the low six bits.
    /// </summary>
    private const int CompressionBitsShift = 6;
    private const byte CompressionNone = 0;
    /// <summary>
    /// 1 &lt;&lt; 6 = 64. CompressionReserved2 is 3 &lt;&lt; 6 = 192, which covers both mode bits,
    /// so it doubles as the mask for extracting the mode on read.
    /// </summary>
    private const byte CompressionLZF = 1 << CompressionBitsShift;
    private const byte CompressionReserved1 = 2 << CompressionBitsShift;
    private const byte CompressionReserved2 = 3 << CompressionBitsShift;
    /// <summary>
    /// Initial capacities for the shared collections below.
    /// </summary>
    private const int BuildingCapacity = 97;
    private const int OffenceCapacity = 45;
        
    /// <summary>
    /// Buildings and units of the current recording or playback. For both, list order defines the
    /// track index order.
    /// </summary>
    private static List<Building> buildings = new List<Building>(BuildingCapacity);
    private static List<Unit> offence = new List<Unit>(OffenceCapacity);
        
    /// <summary>
    /// Active area effects, grouped by kind and side. These are filled by ActivateAreaEffect and
    /// queried by the FindClosestBlockingProtector methods.
    /// </summary>
    private static List<AreaEffect> offensiveProtectors = new List<AreaEffect>(2);
    private static List<AreaEffect> defensiveProtectors = new List<AreaEffect>(2);
    private static List<AreaEffect> defensiveSlowDowns = new List<AreaEffect>(2);
        
    /// <summary>
    /// Recorded pitch (x) and yaw (y) of each building's aimer at recording start, keyed by track
    /// index.
    /// </summary>
    private static Dictionary<int, Vector2> buildingStartOrientations = new Dictionary<int, Vector2>(BuildingCapacity);
    /// <summary>
    /// Recorded start descriptors of units, keyed by track index. IncludeInRecording later fills in
    /// their start position.
    /// </summary>
    private static Dictionary<int, UnitDescriptor> offenceStartDescriptors = new Dictionary<int, UnitDescriptor>(OffenceCapacity);

    /// <summary>
    /// Playback lookup from track index to battle state. Buildings take the first keys and units
    /// the rest.
    /// </summary>
    private static Dictionary<int, BattleState> battleStatesByTrackIndex = new Dictionary<int, BattleState>(BuildingCapacity + OffenceCapacity);
        
    /// <summary>
    /// Resets all shared session state without touching views or ReplayManager.
    /// </summary>
    public static void Initialize ()
    {
        offence.Clear();
        buildings.Clear();
            
        offensiveProtectors.Clear();
        defensiveProtectors.Clear();
        defensiveSlowDowns.Clear();

        buildingStartOrientations.Clear();
        offenceStartDescriptors.Clear();
            
        battleStatesByTrackIndex.Clear();
    }
        
    /// <summary>
    /// Routes the server's replay response to ReplayPlaybackCallback and its replay list updates to
    /// ReplayUpdateCallback.
    /// </summary>
    public static void NetworkSetup ()
    {
        CommandProcessor.RegisterCallback(
            typeof(ClientCmdBattleReplayResp),
            ReplayPlaybackCallback,
            null);

        CommandProcessor.RegisterCallback(
            typeof(ClientCmdBattleReplayUpdate),
            ReplayUpdateCallback,
            null);
    }

    /// <summary>
    /// Requests a replay from the server; playback itself starts in ReplayPlaybackCallback once the
    /// response arrives.
    /// </summary>
    public static void BeginReplay (string battleID)
    {
        // Removing before adding keeps at most one subscription when BeginReplay is called
        // repeatedly.
        ReplayManager.OnPlaybackStop -= OnPlaybackStop;
        ReplayManager.OnPlaybackStop += OnPlaybackStop;
            
        ServerCmdBattleReplay cmd = new ServerCmdBattleReplay(battleID);
        ServerQueue.PushToServer(cmd);
    }
        
    /// <summary>
    /// Has no effect unless a playback is active.
    /// </summary>
    public static void EndReplay ()
    {
        if (ReplayManager.IsActive())
        {
            ReplayManager.PlaybackStop();
            BattleUi.ActiveInstance.EndReplay();
        }
    }

    /// <summary>
    /// Playback teardown: deactivates every unit and building, removes their replay components and
    /// AI bindings, then clears all shared state, the opponent and the health bars.
    /// </summary>
    private static void OnPlaybackStop ()
    {
        // Unsubscribes itself, so the handler runs only once per BeginReplay.
        ReplayManager.OnPlaybackStop -= OnPlaybackStop;
            
        // Unit views are destroyed, unlike building views, which are only deinitialized and belong
        // to the opponent base.
        foreach (Unit unit in offence)
        {
            unit.BattleState.DeactivateAfterBattle();
                
            if (unit.View != null)
            {
                ExcludeFromPlayback(unit);
                UnityEngine.Object.Destroy(unit.View);
                unit.View = null;
            }
        }
            
        // Buildings without a view skip the component teardown but are still deactivated.
        foreach (Building building in buildings)
        {
            building.BattleState.DeactivateAfterBattle();
                
            if (building.View != null)
            {
                // Buildings registered their area effects as defensive, so they must be removed
                // from the defensive lists.
                DeinitializeAreaEffects(building.View, true);
                DeinitializeAI(building.View);
                    
                ReplayBuilding replayBuilding = building.View.GetComponent<ReplayBuilding>();
                replayBuilding.Deinitialize();
            }
        }
            
        offence.Clear();
        buildings.Clear();
                
        offensiveProtectors.Clear();
        defensiveProtectors.Clear();
        defensiveSlowDowns.Clear();

        buildingStartOrientations.Clear();
        offenceStartDescriptors.Clear();

        battleStatesByTrackIndex.Clear();
            
        GameState.Opponent.Clear();
        Healthbar.ClearAfterBattle();
    }
        
    /// <summary>
    /// Returns null and logs a warning for an index with no registered state, for example before
    /// playback has set up the tracks.
    /// </summary>
    public static BattleState FetchBattleStateWithTrackIndex (ushort trackIndex)
    {
        if (!battleStatesByTrackIndex.ContainsKey(trackIndex))
        {
            Debug.LogWarning("Could not fetch a battle state with track index " + trackIndex + "! Returning null. (Sam K.)");
            return null;
        }
            
        return battleStatesByTrackIndex[trackIndex];
    }

    /// <summary>
    /// Removes the replay driver from a destroyed building, then despawns it from the opponent's
    /// base layout.
    /// </summary>
    public static void DestroyPlaybackBuilding (Building building)
    {
        ReplayBuilding replayBuilding = building.View.GetComponent<ReplayBuilding>();
        replayBuilding.Deinitialize();
            
        BaseLayout baseLayout = GameState.Opponent.BaseLayout;
        BattleManager.DespawnDestroyedBuilding(building, baseLayout);
    }
        
    /// <summary>
    /// Activates a playback unit that was instantiated inactive in ReplayPlaybackCallback.
    /// </summary>
    public static void CreatePlaybackUnit (Unit unit)
    {
        IncludeInPlayback(unit);
    }
        
    public static void DestroyPlaybackUnit (Unit unit)
    {
        ExcludeFromPlayback(unit);
        BattleManager.DespawnDestroyedUnit(unit);
    }

    /// <summary>
    /// Shows the unit, sets up its AI for playback, registers its area effects as offensive and
    /// adds a health bar. It expects unit.View to be non-null.
    /// </summary>
    private static void IncludeInPlayback (Unit unit)
    {
        GameObject unitObject = unit.View;
            
        unitObject.SetActive(true);
        InitializeAI(unitObject, unit.BattleState);
        InitializeAreaEffects(unitObject, unit.BattleState, false);
            
        Healthbar.CreateForBattleUnit(unit);
    }
        
    /// <summary>
    /// Reverses IncludeInPlayback: unregisters its offensive area effects, disables its AI and
    /// replay driver, hides the view and removes it from the battle grid.
    /// </summary>
    private static void ExcludeFromPlayback (Unit unit)
    {
        GameObject unitObject = unit.View;
            
        DeinitializeAreaEffects(unitObject, false);
        DeinitializeAI(unitObject);
            
        ReplayUnit replayUnit = unitObject.GetComponent<ReplayUnit>();
        replayUnit.Deinitialize();
            
        unitObject.SetActive(false);
        BattleGrid.ExcludeAttacker(unit);
    }
        
    // This method stores the buildings and offensive units to be recorded;
    public static void PrepareRecording (List<Building> buildings, List<Unit> offence)
    {
        // Clears previous recording state before copying the caller's lists; copying means later
        // changes to those lists do not affect the recording.
        BattleReplay.buildings.Clear();
        BattleReplay.offence.Clear();
            
        buildingStartOrientations.Clear();
        offenceStartDescriptors.Clear();
            
        // The order added here becomes the track order and the serialization order.
        BattleReplay.buildings.AddRange(buildings);
        BattleReplay.offence.AddRange(offence);
    }

    // This method keeps track of starting values of buildings and offensive units;
    public static void BeginRecording (string battleID)
    {
        // Allocates one track recorder per building and unit. The count is cast to ushort, so
        // totals above 65535 would wrap.
        ReplayManager.RecordingStart(battleID);
        ReplayManager.AllocateTrackRecorders((ushort) (buildings.Count + offence.Count));

        // This counter is captured by both delegates, so unit indices continue after the
        // buildings; with 3 buildings and 2 units the buildings get 0 to 2 and the units 3 and 4.
        ushort trackIndex = 0;
        buildings.ForEach(delegate (Building entry)
        {
            entry.BattleState.ReplayTrackIndex = trackIndex;
                
            AimerAI aimer = entry.View.GetComponent<AimerAI>();
            float pitch, yaw;
                
            if (aimer != null)
            {
                if (aimer.PitchTransform != null)
                {
                    pitch = aimer.PitchTransform.localRotation.eulerAngles.x;
                }
                else
                {
                    pitch = 0.0f;
                }
                    
                if (aimer.YawTransform != null)
                {
                    yaw = aimer.YawTransform.localRotation.eulerAngles.y;
                }
                else
                {
                    yaw = 0.0f;
                }
            }
            else
            {
                pitch = 0.0f;
                yaw = 0.0f;
            }
                
            buildingStartOrientations.Add(trackIndex, new Vector2(pitch, yaw));

            ++trackIndex;
        });
            
        offence.ForEach(delegate (Unit entry)
        {
            // Dictionary.Add throws on a duplicate key, so each track index must be unique across
            // buildings and units.
            entry.BattleState.ReplayTrackIndex = trackIndex;
                
            UnitDescriptor descriptor = new UnitDescriptor();
                
            // The current hull is rounded up; for example, a template strength of 100 at integrity
            // 0.333 gives 33.3, which rounds to 34.
            descriptor.HullStrength = Mathf.CeilToInt(entry.Template.HullStrength * entry.BattleState.HullIntegrity);
            // Position and yaw stay zero until IncludeInRecording records where the unit actually
            // entered.
            descriptor.LocalStart = Vector3.zero;
            descriptor.Yaw = 0.0f;
                
            offenceStartDescriptors.Add(trackIndex, descriptor);

            ++trackIndex;
        });
    }

    // This method finalizes the recording after battle and returns the replay as byte array;
    public static byte[] EndRecording (bool compress = false)
    {
        // Stops recording first, so the track data sized and serialized below is final.
        ReplayManager.RecordingStop();
            
        byte[] replay;
            
        int buildingCount = buildings.Count;
        int offenceCount = offence.Count;
            
        // A replay without buildings is rejected; playback rejects a zero building count in the
        // same way.
        if (buildingCount <= 0)
        {
            ShowError("The building count " + buildingCount + " is invalid!");
            return null;
        }
            
        byte compression;
            
        if (compress)
        {
            compression = CompressionLZF;
        }
        else
        {
            compression = CompressionNone;
        }

        // The header is kept separate because only the contents are compressed.
        byte[] header = new byte[HeaderByteCount];
            
        // Version 1 with LZF gives 1 | 64 = 65; without compression it gives 1. The counts in the
        // following bytes are cast to byte, so only their low eight bits are kept.
        header[0] = (byte) (Version | compression);
        header[1] = (byte) BattleState.PropertyCount;
        header[2] = (byte) buildingCount;
        header[3] = (byte) offenceCount;
            
        int byteIndex = 0;
            
        // Sized from the fixed descriptor sizes plus the track data size that ReplayManager
        // reports.
        byte[] contents = new byte[buildingCount * BuildingDescriptorByteCount +
            offenceCount * UnitDescriptorByteCount + ReplayManager.ComputeReplayEventDataSize()];

        // Descriptors come first, and the returned index is where the track data starts.
        byteIndex = SerializeDescriptorsToBytes(contents, byteIndex, BattleState.PropertyCount);
        ReplayManager.SerializeTracksToBytes(contents, byteIndex);
            
        // The lists are cleared after serialization because the serialization methods read them.
        buildings.Clear();
        offence.Clear();
            
        // Only the contents are compressed; the header stays readable so playback can learn the
        // mode before decompressing.
        switch (compression)
        {
        case CompressionNone:
            break;

        case CompressionLZF:
            contents = ByteTools.Compress(contents, ByteTools.CompressionMethod.LZF);
            break;
                
        default:
            EndReplay();
            ShowError("The battle replay compression mode " + compression + " is invalid!");
            return null;
        }
            
        // The final layout is the 4 header bytes followed by the contents, which may be
        // compressed.
        replay = new byte[header.Length + contents.Length];

        byteIndex = 0;
            
        Buffer.BlockCopy(header, 0, replay, byteIndex, header.Length);
        byteIndex += header.Length;
            
        Buffer.BlockCopy(contents, 0, replay, byteIndex, contents.Length);

        return replay;
    }

    /// <summary>
    /// Records a unit's start position and yaw at the moment it enters the battle. The Dictionary
    /// indexer throws KeyNotFoundException for a track index that BeginRecording did not register.
    /// </summary>
    public static void IncludeInRecording (Unit unit)
    {
        int trackIndex = unit.BattleState.ReplayTrackIndex;
        // UnitDescriptor is a struct, so this is a copy, and the write-back below is needed for
        // the change to take effect.
        UnitDescriptor descriptor = offenceStartDescriptors[trackIndex];
            
        descriptor.LocalStart = unit.View.transform.localPosition;
        descriptor.Yaw = unit.View.transform.localRotation.eulerAngles.y;
            
        offenceStartDescriptors[trackIndex] = descriptor;
    }

    /// <summary>
    /// Finds the shield sphere of the chosen side that the segment from beginLocal to endLocal hits
    /// nearest to beginLocal. The ref arguments are written only when a hit is found, so on a false
    /// result they keep the caller's values.
    /// </summary>
    public static bool FindClosestBlockingProtectorBetween (bool findOffensive, Vector3 beginLocal, Vector3 endLocal, ref BattleState protector, ref Vector3 closestIntersection)
    {
        List<AreaEffect> protectors;

        if (findOffensive)
        {
            protectors = offensiveProtectors;
        }
        else
        {
            protectors = defensiveProtectors;
        }
            
        bool intersect = false;
        float closest = float.MaxValue;
        float distance;
            
        BattleState target;

        Vector3 targetIntersection = Vector3.zero;
        Vector3 targetLocal;
                
        foreach (AreaEffect obj in protectors)
        {
            target = obj.BattleState;
                
            // Shields with no energy left do not block.
            if (target.ShieldEnergy <= 0)
            {
                continue;
            }
                
            targetLocal = target.ViewTransform.localPosition;
                
            if (RangeChecks.SegmentSphereIntersection(beginLocal, endLocal, targetLocal,
                target.Range, ref targetIntersection))
            {
                // Squared distances keep the same ordering as real distances without needing a
                // square root.
                distance = (beginLocal - targetIntersection).sqrMagnitude;
                    
                if (distance < closest)
                {
                    intersect = true;
                    closest = distance;
                        
                    // A later protector replaces this one only if its intersection is strictly
                    // closer.
                    protector = target;
                    closestIntersection = targetIntersection;
                }
            }
        }
            
        return intersect;
    }
        
    /// <summary>
    /// Finds the active shield of the chosen side whose sphere contains localPosition and whose
    /// centre is nearest to it. The protector argument is written only on success.
    /// </summary>
    public static bool FindClosestBlockingProtectorAt (bool findOffensive, Vector3 localPosition, ref BattleState protector)
    {
        List<AreaEffect> protectors;

        if (findOffensive)
        {
            protectors = offensiveProtectors;
        }
        else
        {
            protectors = defensiveProtectors;
        }
            
        bool intersect = false;
        float closest = float.MaxValue;
        float distance;
            
        BattleState target;
        Vector3 targetLocal;
                
        foreach (AreaEffect obj in protectors)
        {
            target = obj.BattleState;
                
            if (target.ShieldEnergy <= 0)
            {
                continue;
            }
                
            targetLocal = target.ViewTransform.localPosition;
                
            distance = (localPosition - targetLocal).sqrMagnitude;
                
            // Both values are squared; for example, with range 5 a distance of 3 gives 9, which is
            // below 25 and so counts as inside.
            if (distance < target.Range * target.Range && distance < closest)
            {
                intersect = true;
                closest = distance;
                
                protector = target;
            }
        }
            
        return intersect;
    }

    /// <summary>
    /// Adds an area effect to the list matching its type and side. Absorbing effects go to the
    /// protector lists and defensive slow-downs go to their own list, while other combinations only
    /// log an error.
    /// </summary>
    private static void ActivateAreaEffect (AreaEffect areaEffect, bool isDefensive)
    {
        List<AreaEffect> list = null;
            
        switch (areaEffect.Type)
        {
        case AreaEffectType.AbsorbDamage:
            if (isDefensive)
            {
                list = defensiveProtectors;
            }
            else
            {
                list = offensiveProtectors;
            }
            break;

        case AreaEffectType.SlowDown:
            if (isDefensive)
            {
                list = defensiveSlowDowns;
            }
            else
            {
                Debug.LogError("The offensive slow down area effect on " +
                    areaEffect.BattleState.ViewTransform.name + " is not supported! Please correct it in the prefab or " +
                    "implement it in the code. (Sam K.)");
            }
            break;

        case AreaEffectType.None:
        case AreaEffectType.__InternalCount:
            Debug.LogError("The area effect type " + areaEffect.Type + " on " +
                areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam K.)");
            break;
                
        default:
            Debug.LogError("The area effect type " + areaEffect.Type + " on " +
                areaEffect.BattleState.ViewTransform.name + " is unknown! Please implement it in the code. (Sam K.)");
            break;
        }
            
        // A duplicate activation is ignored with a warning, so each effect appears at most once
        // per list.
        if (list != null)
        {
            if (!list.Contains(areaEffect))
            {
                list.Add(areaEffect);
            }
            else
            {
                Debug.LogWarning("The area effect type " + areaEffect.Type + " on " +
                    areaEffect.BattleState.ViewTransform.name + " has already been activated! Ignoring. (Sam K.)");
            }
        }
    }
        
    /// <summary>
    /// Mirrors ActivateAreaEffect, removing the effect from the list chosen by the same type and
    /// side rules. An effect that is not found only logs a warning.
    /// </summary>
    private static void DeactivateAreaEffect (AreaEffect areaEffect, bool isDefensive)
    {
        List<AreaEffect> list = null;
            
        switch (areaEffect.Type)
        {
        case AreaEffectType.AbsorbDamage:
            if (isDefensive)
            {
                list = defensiveProtectors;
            }
            else
            {
                list = offensiveProtectors;
            }
            break;

        case AreaEffectType.SlowDown:
            if (isDefensive)
            {
                list = defensiveSlowDowns;
            }
            else
            {
                Debug.LogError("The offensive slow down area effect on " +
                    areaEffect.BattleState.ViewTransform.name + " is not supported! Please correct it in the prefab or " +
                    "implement it in the code. (Sam K.)");
            }
            break;

        case AreaEffectType.None:
            Debug.LogError("The area effect type " + areaEffect.Type + " on " +
                areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam K.)");
            break;
                
        case AreaEffectType.__InternalCount:
            Debug.LogError("The area effect type " + areaEffect.Type + " on " +
                areaEffect.BattleState.ViewTransform.name + " is invalid! Please correct it in the prefab. (Sam K.)");
            break;
                
        default:
            Debug.LogError("The area effect type " + areaEffect.Type + " on " +
                areaEffect.BattleState.ViewTransform.name + " is unknown! Please implement it in the code. (Sam K.)");
            break;
        }
            
        if (list != null)
        {
            // IndexOf uses the list's equality check to find the effect.
            int position = list.IndexOf(areaEffect);
                
            if (position >= 0)
            {
                list.RemoveAt(position);
            }
            else
            {
                Debug.LogWarning("The area effect type " + areaEffect.Type + " on " +
                    areaEffect.BattleState.ViewTransform.name + " has already been activated! Ignoring. (Sam K.)");
            }
        }
    }
        
    /// <summary>
    /// Binds each AreaEffect component on the object to the battle state before registering it, so
    /// the FindClosestBlockingProtector methods can read its energy, range and transform.
    /// </summary>
    private static void InitializeAreaEffects (GameObject target, BattleState battleState, bool isDefensive)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to initialize area effects of an invalid object! Ignoring. (Sam K.)");
            return;
        }
            
        AreaEffect[] areaEffects = target.GetComponents<AreaEffect>();
            
        if (areaEffects != null && areaEffects.Length > 0)
        {
            for (int ii = 0; ii < areaEffects.Length; ++ii)
            {
                areaEffects[ii].Initialize(battleState);
                ActivateAreaEffect(areaEffects[ii], isDefensive);
            }
        }
    }
        
    /// <summary>
    /// Unregisters the object's area effects from the lists of the given side. It must be called
    /// with the same isDefensive value used at initialization.
    /// </summary>
    private static void DeinitializeAreaEffects (GameObject target, bool isDefensive)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to deinitialize the area effects of an invalid object! Ignoring. (Sam K.)");
            return;
        }
            
        AreaEffect[] areaEffects = target.GetComponents<AreaEffect>();
            
        if (areaEffects != null && areaEffects.Length > 0)
        {
            for (int ii = 0; ii < areaEffects.Length; ++ii)
            {
                DeactivateAreaEffect(areaEffects[ii], isDefensive);
            }
        }
    }

    /// <summary>
    /// Writes building descriptors, then unit descriptors, in list order, using the platform byte
    /// order of BitConverter. It returns the index just past the last descriptor.
    /// </summary>
    private static int SerializeDescriptorsToBytes (byte[] bytes, int startByteIndex, int propertyCount)
    {
        int byteIndex = startByteIndex;
            
        UnitDescriptor unitDescriptor;
            
        // One buffer is reused for every entry, because each value is written out before the next
        // WriteCrystalBuffValuesTo call refills it.
        float[] properties = new float[BattleState.PropertyCount];
            
        byte[] dataBytes;
        Vector2 orientation;
                
        foreach (Building building in buildings)
        {
            // Start orientation captured by BeginRecording for this building's track.
            orientation = buildingStartOrientations[building.BattleState.ReplayTrackIndex];

            dataBytes = BitConverter.GetBytes(building.ID);
            Buffer.BlockCopy(dataBytes, 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(building.Template.TemplateID);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(building.ResourceAmount);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(building.CellIndex);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;

            dataBytes = BitConverter.GetBytes(orientation.x);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;

            dataBytes = BitConverter.GetBytes(orientation.y);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            // Only the first propertyCount values of the buffer are written.
            building.WriteCrystalBuffValuesTo(properties);
                
            for (int ii = 0; ii < propertyCount; ++ii)
            {
                dataBytes = BitConverter.GetBytes(properties[ii]);
                Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
                byteIndex += dataBytes.Length;
            }
        }
            
        int trackIndex;
            
        foreach (Unit piece in offence)
        {
            trackIndex = piece.BattleState.ReplayTrackIndex;
                
            // A unit without a start descriptor is written as nothing, and the buffer stays
            // unchanged for its slot.
            if (!offenceStartDescriptors.ContainsKey(trackIndex))
            {
                continue;
            }
                
            unitDescriptor = offenceStartDescriptors[trackIndex];

            dataBytes = BitConverter.GetBytes(piece.Item.ID);
            Buffer.BlockCopy(dataBytes, 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(piece.Template.TemplateID);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(unitDescriptor.HullStrength);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(unitDescriptor.LocalStart.x);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(unitDescriptor.LocalStart.y);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(unitDescriptor.LocalStart.z);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;
                
            dataBytes = BitConverter.GetBytes(unitDescriptor.Yaw);
            Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
            byteIndex += dataBytes.Length;

            piece.WriteCrystalBuffValuesTo(properties);
                
            for (int ii = 0; ii < propertyCount; ++ii)
            {
                dataBytes = BitConverter.GetBytes(properties[ii]);
                Buffer.BlockCopy((dataBytes), 0, bytes, byteIndex, dataBytes.Length);
                byteIndex += dataBytes.Length;
            }
        }
            
        // This index is where the track data starts.
        return byteIndex;
    }

    /// <summary>
    /// Reads descriptors in exactly the field order SerializeDescriptorsToBytes writes them,
    /// filling the given arrays to their full length, and returns the index where the track data
    /// starts.
    /// </summary>
    private static int DeserializeDescriptorsFromBytes (BuildingDescriptor[] buildingDescriptors, UnitDescriptor[] offenceDescriptors, byte[] bytes,
        int startByteIndex, int propertyCount)
    {
        int byteIndex = startByteIndex;
            
        float[] properties;
            
        BuildingDescriptor buildingDescriptor = new BuildingDescriptor();
            
        for (int ii = 0; ii < buildingDescriptors.Length; ++ii)
        {
            buildingDescriptor.ID = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            buildingDescriptor.TemplateID = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            buildingDescriptor.ResourceAmount = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            buildingDescriptor.CellIndex = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            buildingDescriptor.Pitch = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);
                
            buildingDescriptor.Yaw = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);

            // A new array is needed for each descriptor, because the struct copy stored below
            // shares the array reference.
            properties = new float[propertyCount];
                
            for (int jj = 0; jj < propertyCount; ++jj)
            {
                properties[jj] = BitConverter.ToSingle(bytes, byteIndex);
                byteIndex += sizeof(float);
            }

            buildingDescriptor.Properties = properties;
                
            buildingDescriptors[ii] = buildingDescriptor;
        }
            
        UnitDescriptor unitDescriptor = new UnitDescriptor();
            
        for (int ii = 0; ii < offenceDescriptors.Length; ++ii)
        {
            unitDescriptor.ID = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            unitDescriptor.TemplateID = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            unitDescriptor.HullStrength = BitConverter.ToInt32(bytes, byteIndex);
            byteIndex += sizeof(int);
                
            // Vector3 is a struct, so its components can be assigned directly on the field.
            unitDescriptor.LocalStart = new Vector3();
            unitDescriptor.LocalStart.x = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);
                
            unitDescriptor.LocalStart.y = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);
                
            unitDescriptor.LocalStart.z = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);
                
            unitDescriptor.Yaw = BitConverter.ToSingle(bytes, byteIndex);
            byteIndex += sizeof(float);
                
            properties = new float[propertyCount];

            for (int jj = 0; jj < propertyCount; ++jj)
            {
                properties[jj] = BitConverter.ToSingle(bytes, byteIndex);
                byteIndex += sizeof(float);
            }

            unitDescriptor.Properties = properties;
                
            offenceDescriptors[ii] = unitDescriptor;
        }
            
        return byteIndex;
    }

    /// <summary>
    /// Sets up an object for playback: behaviours that would act on their own are disabled, while
    /// avoidance is bound to the battle state and enabled.
    /// </summary>
    private static void InitializeAI (GameObject target, BattleState battleState)
    {
        if (target == null)
        {
            Debug.Log("Trying to activate the AI of an invalid object! Ignoring. (Sam K.)");
            return;
        }
            
        MoverAI mover = target.GetComponent<MoverAI>();
        AvoidanceAI avoider = target.GetComponent<AvoidanceAI>();
        AimerAI aimer = target.GetComponent<AimerAI>();
        SpawnerAI spawner = target.GetComponent<SpawnerAI>();
        DamagerAI damager = target.GetComponent<DamagerAI>();
        HackerAI hacker = target.GetComponent<HackerAI>();
        PlannerAI planner = target.GetComponent<PlannerAI>();
            
        // Movement and aiming are driven by the replay components, so the live AI that would
        // control them stays off.
        if (mover != null)
        {
            mover.enabled = false;
        }
            
        // Avoidance is the only AI left running during playback.
        if (avoider != null)
        {
            avoider.Initialize(battleState);
            avoider.enabled = true;
        }
            
        if (aimer != null)
        {
            aimer.enabled = false;
        }
            
        if (spawner != null)
        {
            spawner.enabled = false;
        }
            
        if (damager != null)
        {
            Debug.LogWarning("The case of selfdestructing units is currently unsupported! No damage will be done. (Sam K.)");
            damager.enabled = false;
        }
            
        if (hacker != null)
        {
            hacker.enabled = false;
        }
            
        // A planner's animator is paused unless it is flagged to keep running in battle.
        if (planner != null)
        {
            planner.enabled = false;
                
            BaseAnimator animator = target.GetComponentInChildren<BaseAnimator>();
                
            if (animator != null && !animator.DontDeactivateInBattle)
            {
                animator.enabled = false;
            }
        }
    }

    /// <summary>
    /// Undoes InitializeAI. All AI behaviours are disabled, avoider and hacker are deinitialized,
    /// and a planner's animator is re-enabled.
    /// </summary>
    private static void DeinitializeAI (GameObject target)
    {
        if (target == null)
        {
            Debug.Log("Trying to deactivate the AI of an invalid object! Ignoring. (Sam K.)");
            return;
        }
            
        MoverAI mover = target.GetComponent<MoverAI>();
        AvoidanceAI avoider = target.GetComponent<AvoidanceAI>();
        AimerAI aimer = target.GetComponent<AimerAI>();
        SpawnerAI spawner = target.GetComponent<SpawnerAI>();
        DamagerAI damager = target.GetComponent<DamagerAI>();
        HackerAI hacker = target.GetComponent<HackerAI>();
        PlannerAI planner = target.GetComponent<PlannerAI>();
            
        if (mover != null)
        {
            mover.enabled = false;
        }
            
        if (avoider != null)
        {
            avoider.Deinitialize();
            avoider.enabled = false;
        }
            
        if (aimer != null)
        {
            aimer.enabled = false;
        }
            
        if (spawner != null)
        {
            spawner.enabled = false;
        }
            
        if (damager != null)
        {
            damager.enabled = false;
        }
            
        if (hacker != null)
        {
            hacker.Deinitialize();
            hacker.enabled = false;
        }
            
        if (planner != null)
        {
            planner.enabled = false;
                
            BaseAnimator animator = target.GetComponentInChildren<BaseAnimator>();
                
            // Re-enabled regardless of DontDeactivateInBattle, which covers both cases from
            // InitializeAI.
            if (animator != null)
            {
                animator.enabled = true;
            }
        }
    }
        
    /// <summary>
    /// Logs the message as a warning and also shows it on screen in the alert colour.
    /// </summary>
    private static void ShowError (string message)
    {
        Debug.LogWarning(message);
            
        OnscreenMessages.ActiveInstance.Enqueue(message, OnscreenMessages.ActiveInstance.alertColor, true);
    }

    // This method gets called when the server sends updated battle replays;
    private static void ReplayUpdateCallback (BaseClientCmd command, UnityEngine.Object parameter)
    {
        // Forwards newly reported battles to the battle list only when the server signals no
        // error.
        ClientCmdBattleReplayUpdate cmd = (ClientCmdBattleReplayUpdate) command;
            
        if (cmd.ErrorCode == (int)ErrorCode.NoError)
        {
            WinBattleList.ActiveInstance.OnNewBattles(cmd.battles);
        }
    }

    // This method gets called when the server responds to a battle replay request;
    private static void ReplayPlaybackCallback (BaseClientCmd command, UnityEngine.Object parameter)
    {
        // Rebuilds a recorded battle. It parses the header, decompresses if needed, reads the
        // descriptors and tracks, recreates the opponent base and attacking units, and binds each
        // one to a track player. Any validation failure after playback has started calls EndReplay
        // before returning.
        ClientCmdBattleReplayResp cmd = (ClientCmdBattleReplayResp) command;
            
        // A null battle is treated as invalid data, and an empty ID is treated as a denial.
        if (cmd.battle == null)
        {
            ShowError("The server did not send valid replay data! Ignoring. (Sam K.");
            return;
        }
            
        BattleDAO battle = cmd.battle;
            
        if (cmd.battle._id.Length <= 0)
        {
            ShowError("The server has denied a battle replay. (Sam K.)");
            return;
        }
            
        Debug.Log("Server has accepted the battle replay for the battle ID " + battle._id + " with the seed " +
            battle.seed + ". (Sam K.)");
            
        // Playback is started before parsing, which is why the later failures call EndReplay.
        ReplayManager.PlaybackStart(battle._id);
            
        buildings.Clear();
        offence.Clear();
            
        byte[] bytes = battle.replay_event_data;
            
        int byteIndex = 0;
        int elementCount;
            
        // The header is read as four single bytes, matching the layout written by EndRecording.
        int loadByte = bytes[byteIndex++];
            
        // Masking with 192 keeps the mode bits; for example, 65 gives 64 (LZF), and clearing them
        // leaves version 1.
        byte compression = (byte) (loadByte & CompressionReserved2);
        loadByte &= ~CompressionReserved2;
            
        int version = loadByte;
            
        // Only versions older than the supported one are rejected.
        if (version < Version)
        {
            EndReplay();
            ShowError("The battle replay header version " + version + " is incompatible to the latest supported version " +
                Version + "!");
            return;
        }

        // The property count must equal the current BattleState.PropertyCount, because the
        // descriptor layout depends on it.
        elementCount = bytes[byteIndex++];
            
        if (elementCount != BattleState.PropertyCount)
        {
            EndReplay();
            ShowError("The battle replay property count " + elementCount + " is invalid!");
            return;
        }
            
        // A zero building count is rejected, matching the rule in EndRecording.
        int buildingCount = bytes[byteIndex++];
            
        if (buildingCount <= 0)
        {
            EndReplay();
            ShowError("The battle replay building descriptor count " + buildingCount + " is invalid!");
            return;
        }

        int offenceCount = bytes[byteIndex++];
            
        // Mode 192 and any other value besides none and LZF are rejected.
        switch (compression)
        {
        case CompressionNone:
            break;

        case CompressionLZF:
            // Only the bytes after the header are decompressed, so indexing restarts at 0 in the
            // new buffer.
            bytes = ByteTools.Decompress(bytes, byteIndex, ByteTools.CompressionMethod.LZF);
            byteIndex = 0;
            break;

        default:
            EndReplay();
            ShowError("The battle replay compression mode " + compression + " is invalid!");
            return;
        }
            
        // The descriptor arrays are sized from the header counts, and
        // DeserializeDescriptorsFromBytes fills them completely.
        BuildingDescriptor[] buildingDescriptors = new BuildingDescriptor[buildingCount];
        UnitDescriptor[] offenceDescriptors = new UnitDescriptor[offenceCount];
            
        byteIndex = DeserializeDescriptorsFromBytes(buildingDescriptors, offenceDescriptors, bytes, byteIndex, elementCount);
            
        // A null result means the track players could not be allocated for this count.
        ReplayTrackPlayer[] trackPlayers = ReplayManager.AllocateTrackPlayers((ushort) (buildingCount + offenceCount));
            
        if (trackPlayers == null)
        {
            EndReplay();
            ShowError("The battle replay track count of " + (buildingCount + offenceCount) + " is invalid!");
            return;
        }
            
        Collection<BuildingDAO> buildingData = new Collection<BuildingDAO>();
        Collection<UnitDAO> offenceData = new Collection<UnitDAO>();
            
        BuildingDAO buildingDAO;
            
        foreach (BuildingDescriptor buildingEntry in buildingDescriptors)
        {
            buildingDAO = new BuildingDAO();
                
            // The stored ID is negated, so a recorded ID of 12 becomes -12.
            buildingDAO.id = -buildingEntry.ID;
            buildingDAO.building_ref = buildingEntry.TemplateID;
            buildingDAO.fill_level = buildingEntry.ResourceAmount;
            buildingDAO.pos = buildingEntry.CellIndex;
                
            buildingData.Add(buildingDAO);
        }
            
        UnitDAO offenceDAO;
            
        foreach (UnitDescriptor offenceEntry in offenceDescriptors)
        {
            offenceDAO = new UnitDAO();
                
            offenceDAO.id = -offenceEntry.ID;
            offenceDAO.unit_ref = offenceEntry.TemplateID;
            offenceDAO.hitpoints = offenceEntry.HullStrength;
                
            offenceData.Add(offenceDAO);
        }
            
        // The track data follows directly after the descriptors.
        ReplayManager.DeserializeTracksFromBytes(bytes, byteIndex);
            
        User opponent = GameState.Opponent;
            
        // The opponent is reset and then filled from the battle data and the rebuilt buildings.
        opponent.Initialize(null);
        opponent.CopyFrom(battle, buildingData);

        List<Building> opponentBuildings = opponent.Buildings;
            
        float[] properties;
            
        int descriptorIndex = 0;
            
        // Descriptors are paired with opponent.Buildings by position, so that list must keep the
        // order of buildingData.
        foreach (Building building in opponentBuildings)
        {
            properties = buildingDescriptors[descriptorIndex++].Properties;
            building.ReadCrystalBuffValuesFrom(properties);
            BattleReplay.buildings.Add(building);
        }
            
        BasesManager.ActiveInstance.ShowBase(HomeBase.ReplayHomeBase);
            
        Healthbar.CreateForBattleBuildings(buildings);

        GameObject entity;
        ReplayBuilding replayBuilding;

        AimerAI aimer;
        SpawnerAI spawner;
        HackerAI hacker;

        BuildingDescriptor buildingDescriptor;
            
        // Track indices restart at 0 and follow the recording order, with buildings first and then
        // units.
        ushort trackIndex = 0;
        descriptorIndex = 0;
            
        foreach (Building building in opponentBuildings)
        {
            buildingDescriptor = buildingDescriptors[descriptorIndex++];
                
            // Each building's battle state is initialized and activated before its index is
            // registered and its replay driver is attached.
            building.BattleState.Initialize(building, true);
            building.BattleState.ActivateForBattle();
                
            building.BattleState.ReplayTrackIndex = trackIndex;
            battleStatesByTrackIndex.Add(trackIndex, building.BattleState);
                
            entity = building.View;
                
            // The recorded start orientation is applied to the aimer's pitch and yaw pivots where
            // they exist.
            aimer = entity.GetComponent<AimerAI>();
                
            if (aimer != null)
            {
                if (aimer.PitchTransform != null)
                {
                    aimer.PitchTransform.localRotation = Quaternion.Euler(buildingDescriptor.Pitch, 0.0f, 0.0f);
                }
                    
                if (aimer.YawTransform != null)
                {
                    aimer.YawTransform.localRotation = Quaternion.Euler(0.0f, buildingDescriptor.Yaw, 0.0f);
                }
            }
                
            spawner = entity.GetComponent<SpawnerAI>();
            hacker = entity.GetComponent<HackerAI>();
                
            // ReplayBuilding drives the building from its track, and InitializeAI switches off the
            // competing live AI.
            replayBuilding = entity.AddComponent<ReplayBuilding>();
                
            replayBuilding.Initialize(building, trackPlayers[trackIndex++], aimer, spawner, hacker);
                
            // Buildings register their area effects as defensive.
            InitializeAI(entity, building.BattleState);
            InitializeAreaEffects(entity, building.BattleState, true);
        }
            
        descriptorIndex = 0;
            
        Unit offender;
            
        UnitDescriptor offenceDescriptor;
        UnitTemplate template;
            
        // Units are created from their template and recorded hit points, then instantiated
        // inactive; they become visible when CreatePlaybackUnit runs.
        foreach (UnitDAO piece in offenceData)
        {
            template = TemplateDB.GetUnitTemplateByID(piece.unit_ref);
            offender = Unit.Create(template);
            offender.SetData(piece);
                
            entity = (GameObject) UnityEngine.Object.Instantiate(PrefabDB.GetUnitPrefab(template.TypeID, template.Level));
            entity.name = offender.GetInstanceName();

            aimer = entity.GetComponent<AimerAI>();
            spawner = entity.GetComponent<SpawnerAI>();
                
            // The view stays hidden, and IncludeInPlayback later activates it.
            entity.SetActive(false);
            offender.View = entity;
                
            // The unit is added to the battle grid now and removed again by ExcludeFromPlayback.
            BattleGrid.IncludeAttacker(offender);
                
            offenceDescriptor = offenceDescriptors[descriptorIndex++];
                
            entity.transform.localPosition = offenceDescriptor.LocalStart;
            entity.transform.localRotation = Quaternion.Euler(0.0f, offenceDescriptor.Yaw, 0.0f);

            properties = offenceDescriptor.Properties;
            offender.ReadCrystalBuffValuesFrom(properties);
                
            BattleReplay.offence.Add(offender);
                
            offender.BattleState.Initialize(offender, true);
            offender.BattleState.ActivateForBattle();
                
            // Unit indices continue after the last building index.
            offender.BattleState.ReplayTrackIndex = trackIndex;
            battleStatesByTrackIndex.Add(trackIndex, offender.BattleState);
                
            ReplayUnit replayUnit = entity.AddComponent<ReplayUnit>();

            replayUnit.Initialize(offender, trackPlayers[trackIndex++], aimer, spawner);
        }
            
        // The battle UI is switched to replay mode only after all tracks and views are bound.
        BattleUi.ActiveInstance.BeginReplay();
    }
}
