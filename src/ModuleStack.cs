using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Abstract module base class for every module attachable to the module stack.
/// </summary>
public abstract class ModuleBase : MonoBehaviour {

    /// <summary>
    /// Starts the processing to be executed with each update call.
    /// </summary>
    public abstract void Process();


    
    /// <summary>
    /// Whether or not to block execution of the remaining modules.
    /// </summary>
    public virtual bool IsBlocking() {
        // Non-blocking by default, so the remaining modules of the same lane still run.
        return false;
    }
}


/// <summary>
/// Modular architecture component with optional task lanes for prioritizing execution.
/// </summary>
public class ModuleStack : MonoBehaviour
{
    /// <summary>
    /// Invalid lane ID for catching definition errors.
    /// </summary>
    public const int UndefinedLaneID = int.MinValue;


    /// <summary>
    /// Default lane ID for best-effort executed modules.
    /// </summary>
    public const int DefaultLaneID = 0;



    /// <summary>
    /// Container for queueing modules.
    /// </summary>
    private class ModuleLane
    {
        /// <summary>
        /// The ID for looking up the lane.
        /// </summary>
        internal int ID = ModuleStack.UndefinedLaneID;


        /// <summary>
        /// The stacked modules of the current lane.
        /// </summary>
        internal List<ModuleBase> Modules = new List<ModuleBase>();
    }



    /// <summary>
    /// The local reference to the default module lane.
    /// </summary>
    private static ModuleLane defaultLane = null;


    /// <summary>
    /// The local reference container to all custom module lanes.
    /// </summary>
    private static List<ModuleLane> customLanes = new List<ModuleLane>();



    /// <summary>
    /// Initializes the module stack with custom task lanes.
    /// </summary>
    public static void Initialize(int[] customLaneIDs) {
        // Init links to all module lanes.
        if (defaultLane != null)
        {
            // Re-initializing empties every lane, so modules registered earlier are dropped and
            // must register again.
            defaultLane.Modules.Clear();
        }

        foreach (ModuleLane l in customLanes)
        {
            l.Modules.Clear();
        }
        customLanes.Clear();



        // Create the ordinary task queue.
        defaultLane = new ModuleLane();
        defaultLane.ID = ModuleStack.DefaultLaneID;

        if (customLaneIDs != null)
        {
            // Create the prioritized queues in the given order.
            foreach (int customID in customLaneIDs)
            {
                if (customID == ModuleStack.DefaultLaneID)
                {
                    Debug.LogError("The default lane ID " + ModuleStack.DefaultLaneID + " cannot be used for a custom lane ID! Please choose another ID.");
                    // Returning here keeps only the lanes created before the rejected ID; for IDs
                    // {5, 0, 7} only lane 5 exists.
                    return;
                }

                if (customID == ModuleStack.UndefinedLaneID)
                {
                    Debug.LogError("The undefined lane ID " + ModuleStack.UndefinedLaneID + " cannot be used for a custom lane ID! Please choose another ID.");
                    return;
                }

                ModuleLane customLane = new ModuleLane();
                customLane.ID = customID;
                // Duplicate IDs each get a lane, but Select always returns the first, so later
                // duplicates stay empty.
                customLanes.Add(customLane);
            }
        }
    }


    /// <summary>
    /// Registers a module to the stack.
    /// </summary>
    public static void Register(ModuleBase module, int laneID = ModuleStack.DefaultLaneID)
    {
        // Escape on invalid parameter.
        if (module == null)
        {
            Debug.LogWarning("No module passed! Ignoring.");
            return;
        }

        // Catch disallowed lane ID.
        if (laneID == ModuleStack.UndefinedLaneID)
        {
            Debug.LogWarning("The undefined lane ID " + ModuleStack.UndefinedLaneID + " cannot be used for modules! Ignoring.");
            return;
        }


        // Add if it does not exist.
        List<ModuleBase> modules = Select(laneID).Modules;
        // The duplicate check is per lane; the same module may sit in several lanes.
        if (modules.Contains(module))
        {
            Debug.LogWarning("The module is already registered! Ignoring.");
            return;
        }
        // Inserting at the front makes the most recently registered module run first.
        Select(laneID).Modules.Insert(0, module);
    }


    /// <summary>
    /// Deregisters a module from the stack.
    /// </summary>
    public static void Deregister(ModuleBase module, int laneID = ModuleStack.DefaultLaneID)
    {
        // Escape on invalid parameter.
        if (module == null)
        {
            Debug.LogWarning("No module passed! Ignoring.");
            return;
        }
        
        // Catch disallowed lane ID.
        if (laneID == ModuleStack.UndefinedLaneID)
        {
            Debug.LogWarning("The undefined lane ID " + ModuleStack.UndefinedLaneID + " cannot be used for modules! Ignoring.");
            return;
        }


        // Remove if it exists.
        List<ModuleBase> modules = Select(laneID).Modules;
        // The lane ID must match the one used in Register, or the lookup searches another lane and
        // only warns.
        int moduleIndex = modules.IndexOf(module);
        if (moduleIndex < 0)
        {
            Debug.LogWarning("The module is already unregistered! Ignoring.");
            return;
        }
        modules.RemoveAt(moduleIndex);
    }



    /// <summary>
    /// Executes all custom core functionalities centrally.
    /// </summary>
    private void Update() {
        // Execute the ordinary queue.
        ModuleBase[] moduleCache = new ModuleBase[0];
        // Requires Initialize to have run, since defaultLane starts null. Processing a snapshot
        // lets modules register or deregister during Process without breaking the loop; a module
        // removed mid-frame still runs this frame.
        System.Array.Resize(ref moduleCache, defaultLane.Modules.Count);
        defaultLane.Modules.CopyTo(moduleCache);
        foreach (ModuleBase module in moduleCache)
        {
            module.Process();
            if (module.IsBlocking())
            {
                // Blocking only stops the rest of this lane; the custom lanes below still run.
                break;
            }
        }


        // Execute the prioritized queues in the given order.
        foreach (ModuleLane lane in customLanes)
        {
            // Custom lanes run after the default lane, in the order given to Initialize, reusing
            // one array.
            System.Array.Resize(ref moduleCache, lane.Modules.Count);
            lane.Modules.CopyTo(moduleCache);
            foreach (ModuleBase module in moduleCache)
            {
                module.Process();
                if (module.IsBlocking())
                {
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Selects the module lane corresponding to the registered ID.
    /// </summary>
    private static ModuleLane Select(int laneID)
    {
        // Warn about the undefined lane ID and fall back to the default lane.
        if (laneID == ModuleStack.UndefinedLaneID)
        {
            // Register and Deregister reject this ID themselves, so this is reached only by direct
            // calls.
            Debug.LogWarning("Cannot select the lane with the undefined lane ID " + ModuleStack.UndefinedLaneID + "! Selecting the default lane instead. (The call to this might cause unexpected behaviour and should be fixed!)");
            return defaultLane;
        }
        

        // Find the lane with the corresponding ID.
        if (laneID != ModuleStack.DefaultLaneID)
        {
            // Linear search; the first lane with a matching ID wins.
            foreach (ModuleLane lane in customLanes)
            {
                if (lane.ID == laneID)
                {
                    return lane;
                }
            }
            // An unknown ID falls back to the default lane, so a module registered under it
            // silently runs there.
            Debug.LogWarning("Cannot select the lane with unknown ID " + laneID + "! Selecting the default lane instead. (The call to this might cause unexpected behaviour and should be fixed!)");
        }
        return defaultLane;
    }
}
