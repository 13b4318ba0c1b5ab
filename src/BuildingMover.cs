/*
 * Lets the player pick up one building at a time on the home base layout, drag it and drop it,
 * updating the layout locally at once and then asking the server to confirm relocations or swaps.
 * Select finishes the previous selection (revert, swap with a movable building, or settle into the
 * nearest unoccupied cell) and then starts the new one by freeing its cell and showing markers;
 * MoveTo follows the pointer while dragging and previews the drop cell. Each request sent is
 * remembered in one of two static dictionaries; IsPending then makes any further move of the
 * buildings involved revert. The response callbacks registered in Awake clear those entries or
 * roll the layout back on a denial.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingMover : MonoBehaviour
{
    // Properties
    //

    public GameObject ClosestUnoccupiedMarker;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened mover.
    /// </summary>
    public static BuildingMover ActiveInstance { get; private set; }


    // Public methods
    //

    public void Select(Building building)
    {
        Debug.Log("Selecting " + building);
        // Camera dragging stays blocked while a building is held and is released by Select(null).
        CameraBlocker.cameraIsBlocked = building != null;
        BaseLayout baseLayout = BaseConstruction.ActiveInstance.HomeBaseLayout;
        // Selecting the same building again skips the finishing step and only frees its cell and
        // recreates the markers below.
        if (selection != null && selection != building)
        {
            // If a building was already selected, deselect it.
            Transform lastSelectionTransform = selection.View.transform;
            Vector3 lastSelectionPosition = lastSelectionTransform.localPosition;
            // The held building's own cell was freed when it was selected, so this index is
            // occupied only if the view was left over some other building's cell.
            int lastSelectionIndex = BaseLayout.PositionToIndex(lastSelectionPosition);
            if (baseLayout.IsOccupied(lastSelectionIndex))
            {
                // If the last selection position is occupied, it means we've selected
                // another potential cell without moving. There are two cases:
                if (baseLayout.IsMovable(lastSelectionIndex))
                {
                    // We need to swap such buildings.
                    Building other = baseLayout.GetAt(lastSelectionIndex);
                    int srcId = selection.ID;
                    int destId = other.ID;
                    // IsPending also guards pendingSwaps.Add below: a source ID already used as a
                    // key never gets this far, so Add cannot throw on a duplicate key.
                    if (IsPending(srcId) || IsPending(destId))
                    {
                        // If any of these buildings are associated with any pending operation,
                        // we simply revert.
                        lastSelectionTransform.localPosition = BaseLayout.PositionFromIndex(selection.CellIndex);
                        // Reverting re-occupies the original cell, which was freed when the
                        // building was picked up.
                        baseLayout.Occupy(selection.CellIndex, selection.Template.TypeID);
                    }
                    else
                    {
                        // Optimization, if before both IDs were negative, we just don't ask the server to confirm.
                        bool dontAsk = srcId < 0 || destId < 0;
                        // Swap exchanges only the cell indices and view positions. With the
                        // selection at cell 5 and the other at 9, afterwards the selection is at 9
                        // and the other at 5; cell 9 is freed and re-occupied with the selection's
                        // type, and the freed cell 5 takes the other's type.
                        Swap(selection, other);
                        baseLayout.Deoccupy(selection.CellIndex);
                        baseLayout.Occupy(selection.CellIndex, selection.Template.TypeID);
                        baseLayout.Occupy(other.CellIndex, other.Template.TypeID);
                        if (!dontAsk)
                        {
                            Debug.Log("Requesting swapping of the buildings with ID " + srcId + " and ID " + destId + ".");
                            // Keyed by the source ID with the destination ID as the value, which
                            // is how BuildingsSwapCallback matches the response.
                            pendingSwaps.Add(srcId, destId);
                            ServerQueue.PushToServer(new ServerCmdBuildingSwap(srcId, destId));
                        }
                    }
                }
                else
                {
                    // The last selection position is not unoccupied and not movable, so we revert the last selection.
                    lastSelectionTransform.localPosition = BaseLayout.PositionFromIndex(selection.CellIndex);
                    baseLayout.Occupy(selection.CellIndex, selection.Template.TypeID);
                }
            }
            else
            {
                // If the last selection position is not occupied, it means we've had
                // a valid selection and have moved. We finish moving.
                int closestUnoccupiedIndex = baseLayout.FindClosestUnoccupiedIndex(lastSelectionIndex, selection);
                int buildingId = selection.ID;
                bool invalidMove = !baseLayout.IsValidIfOccupied(closestUnoccupiedIndex);
                if (invalidMove || IsPending(buildingId))
                {
                    // The move is invalid or the building is still pending
                    // a response from the server, so we need to revert.
                    lastSelectionTransform.localPosition = BaseLayout.PositionFromIndex(selection.CellIndex);
                    baseLayout.Occupy(selection.CellIndex, selection.Template.TypeID);
                }
                else
                {
                    // A negative ID never produces a server request; the move stays local only.
                    bool dontAsk = buildingId < 0;
                    int oldCellIndex = selection.CellIndex;
                    selection.CellIndex = closestUnoccupiedIndex;
                    selection.View.transform.localPosition = BaseLayout.PositionFromIndex(selection.CellIndex);
                    baseLayout.Occupy(selection.CellIndex, selection.Template.TypeID);
                    // Dropping a building back on its own cell changes nothing on the server, so
                    // no request is sent.
                    if (!dontAsk && closestUnoccupiedIndex != oldCellIndex)
                    {
                        Debug.Log("Requesting the relocation of building with ID " + buildingId + " from cell index " + oldCellIndex + " to cell index " + closestUnoccupiedIndex + ".");
                        // The old cell is stored so that a denial in BuildingRelocateCallback can
                        // put the building back.
                        pendingRelocations.Add(buildingId, oldCellIndex);
                        ServerQueue.PushToServer(new ServerCmdBuildingMove(buildingId, closestUnoccupiedIndex));
                    }
                }
            }
        }
        if (building != null)
        {
            // Freeing the cell lets the held building be dropped back onto it and makes the
            // occupied check above mean another building.
            if (building.CellIndex >= 0)
            {
                // A negative cell index means the building is not placed in the layout yet.
                baseLayout.Deoccupy(building.CellIndex);
            }
            // The selection marker goes on the building's view, and the nearest-cell marker is
            // shown until deselection.
            CreateSelectionMarker(building.View.transform);
            ClosestUnoccupiedMarker.SetActive(true);
        }
        else if (selection != null && selection.CellIndex >= 0)
        {
            CreateSelectionMarker(null);
            ClosestUnoccupiedMarker.SetActive(false);
        }
        Soundman.PlayBuildingPick(true);
        // Assigned last, because the finishing code above must still see the previous selection.
        selection = building;
    }

    /// <summary>
    /// Requires a current selection. The view follows the raw position, while the marker snaps to
    /// the nearest unoccupied cell for that position.
    /// </summary>
    public void MoveTo(Vector3 position)
    {
        BaseLayout baseLayout = BaseConstruction.ActiveInstance.HomeBaseLayout;
        int positionIndex = BaseLayout.PositionToIndex(position);
        selection.View.transform.localPosition = position;
        int closestUnoccupiedIndex = baseLayout.FindClosestUnoccupiedIndex(positionIndex, selection);
        ClosestUnoccupiedMarker.transform.localPosition = BaseLayout.PositionFromIndex(closestUnoccupiedIndex);
    }


    // Private properties
    //

    private Building selection;
    private GameObject selectionMarker;
    /// <summary>
    /// Rebuilt from scratch by every SetUnpoweredMarkers call.
    /// </summary>
    private List<GameObject> unpoweredMarkers = new List<GameObject>();

    /// <summary>
    /// Static, so pending entries are shared by all instances. pendingRelocations maps a building
    /// ID to the cell it left, and pendingSwaps maps a source ID to a destination ID.
    /// </summary>
    private static Dictionary<int, int> pendingRelocations = new Dictionary<int, int>();
    private static Dictionary<int, int> pendingSwaps = new Dictionary<int, int>();


    // Private methods
    //

    private void Awake()
    {
        ActiveInstance = this;
        // Awake clears both dictionaries, so responses to requests made before this Awake are
        // ignored by the callbacks.
        pendingRelocations.Clear();
        pendingSwaps.Clear();
        ClosestUnoccupiedMarker.SetActive(false);
        // Server responses reach the static callbacks below through these registrations.
        CommandProcessor.RegisterCallback(
            typeof(ClientCmdBuildingMoveResp),
            BuildingRelocateCallback);
        CommandProcessor.RegisterCallback(
            typeof(ClientCmdBuildingSwapResp),
            BuildingsSwapCallback);
    }

    /// <summary>
    /// Always destroys the current selection marker. A non-null transform gets a new marker at its
    /// origin, and null only removes it. Unpowered markers are refreshed in both cases.
    /// </summary>
    private void CreateSelectionMarker(Transform transform)
    {
        Debug.Log("createSelectionMarker " + transform);
        if (selectionMarker != null)
        {
            Destroy(selectionMarker);
        }
        if (transform != null)
        {
            selectionMarker = Instantiate(PrefabLibrary.ActiveInstance.BuildingSelectionMarker);
            selectionMarker.transform.parent = transform;
            selectionMarker.transform.localPosition = Vector3.zero;
        }
        SetUnpoweredMarkers();
    }

    private void SetUnpoweredMarkers()
    {
        foreach (GameObject marker in unpoweredMarkers)
        {
            Destroy(marker);
        }
        unpoweredMarkers.Clear();
        BaseLayout layout = BaseConstruction.ActiveInstance.HomeBaseLayout;
        // One marker is placed on each unpowered building that has a view; buildings without a
        // view are skipped.
        foreach (int cellIndex in layout.GetUnpoweredList())
        {
            Building building = layout.GetAt(cellIndex);
            GameObject buildingView = building.View;
            if (buildingView != null)
            {
                GameObject marker = Instantiate(PrefabLibrary.ActiveInstance.BuildingUnpoweredMarker);
                marker.transform.parent = buildingView.transform;
                marker.transform.localPosition = Vector3.zero;
                unpoweredMarkers.Add(marker);
            }
        }
    }

    /// <summary>
    /// A building counts as pending if it has an outstanding relocation, is either side of an
    /// outstanding swap, or GameState reports a pending response for its ID.
    /// </summary>
    private static bool IsPending(int buildingID)
    {
        bool result = false;
        result = result || pendingRelocations.ContainsKey(buildingID);
        result = result || pendingSwaps.ContainsKey(buildingID);
        result = result || pendingSwaps.ContainsValue(buildingID);
        result = result || GameState.IsPendingResponse(buildingID);
        return result;
    }

    /// <summary>
    /// Layout occupancy is left to the callers, which free and occupy cells around this call.
    /// </summary>
    private static void Swap(Building source, Building destination)
    {
        int oldSourceCellIndex = source.CellIndex;
        source.CellIndex = destination.CellIndex;
        destination.CellIndex = oldSourceCellIndex;
        source.View.transform.localPosition = BaseLayout.PositionFromIndex(source.CellIndex);
        destination.View.transform.localPosition = BaseLayout.PositionFromIndex(destination.CellIndex);
    }


    // Event handlers
    //

    private static void BuildingRelocateCallback(BaseClientCmd command, Object parameter)
    {
        ClientCmdBuildingMoveResp buildingMoveCommand = (ClientCmdBuildingMoveResp)command;
        int buildingId = buildingMoveCommand.buildingId;
        // Entries are matched by building ID only, so a second response for the same ID after
        // removal is ignored.
        if (!pendingRelocations.ContainsKey(buildingId))
        {
            // The response does not belong to a relocation requested here.
            return;
        }
        // On acceptance the local layout already shows the move, so only the pending entry is
        // dropped.
        if (buildingMoveCommand.ErrorCode == (int)ErrorCode.NoError)
        {
            Debug.Log("Server has accepted the relocation of the building with ID " + buildingId + ".");
        }
        else
        {
            Debug.Log("Server has denied the relocation of the building with ID " + buildingId + ".");
            // We need to return the building to its original position.
            BaseLayout layout = BaseConstruction.ActiveInstance.HomeBaseLayout;
            Building building = GameState.FindPlayerBuilding(buildingId);
            // The cell it moved to is freed, and the stored original cell is restored and
            // occupied.
            layout.Deoccupy(building.CellIndex);
            building.CellIndex = pendingRelocations[buildingId];
            building.View.transform.localPosition = BaseLayout.PositionFromIndex(building.CellIndex);
            layout.Occupy(building.CellIndex, building.Template.TypeID);
        }
        // Removed on both outcomes, which lets the building be moved again.
        pendingRelocations.Remove(buildingId);
    }

    private static void BuildingsSwapCallback(BaseClientCmd command, Object parameter)
    {
        ClientCmdBuildingSwapResp buildingSwapCommand = (ClientCmdBuildingSwapResp)command;
        int sourceBuildingId = buildingSwapCommand.srcBuildingId;
        int destBuildingId = buildingSwapCommand.destBuildingId;
        // The source must be a key and the destination any stored value; the two are not checked
        // as the same pair.
        if (!pendingSwaps.ContainsKey(sourceBuildingId) ||
            !pendingSwaps.ContainsValue(destBuildingId))
        {
            // The response does not belong to a swap requested here.
            return;
        }
        if (buildingSwapCommand.ErrorCode == (int)ErrorCode.NoError)
        {
            Debug.Log("Server has accepted the swapping of the buildings with ID " + sourceBuildingId + " and ID " + destBuildingId + ".");
        }
        else
        {
            Debug.Log("Server has denied the swapping of the buildings with ID " + sourceBuildingId + " and ID " + destBuildingId + ".");
            // We need to swap the buildings back to their original positions.
            BaseLayout layout = BaseConstruction.ActiveInstance.HomeBaseLayout;
            Building sourceBuilding = GameState.FindPlayerBuilding(sourceBuildingId);
            Building destBuilding = GameState.FindPlayerBuilding(destBuildingId);
            // Both cells are freed before swapping back, then re-occupied with each building's
            // type at its restored cell.
            layout.Deoccupy(sourceBuilding.CellIndex);
            layout.Deoccupy(destBuilding.CellIndex);
            Swap(sourceBuilding, destBuilding);
            layout.Occupy(sourceBuilding.CellIndex, sourceBuilding.Template.TypeID);
            layout.Occupy(destBuilding.CellIndex, destBuilding.Template.TypeID);
        }
        // Removing the key also removes its destination value, so both buildings stop counting as
        // pending.
        pendingSwaps.Remove(sourceBuildingId);
    }
}
