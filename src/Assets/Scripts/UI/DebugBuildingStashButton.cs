/*
 * Lets a tk2d UI button either move the selected building into the game state's stash or take back
 * the entry at the stash's last index, depending on StashMode. The mode is copied once in Awake,
 * so OnEnable and OnDisable always add and remove the same click handler.
 */
using UnityEngine;

public class DebugBuildingStashButton : MonoBehaviour
{
    public enum Mode
    {
        Push,
        Pop
    }
    public Mode StashMode;

    /// <summary>
    /// Fixed at Awake; later inspector changes to StashMode are ignored.
    /// </summary>
    private Mode mode;
    private tk2dUIItem uiItem;

    void Awake()
    {
        this.uiItem = this.gameObject.GetComponent<tk2dUIItem>();
        this.mode = this.StashMode;
    }

    void OnEnable()
    {
        if (uiItem != null)
        {
            if (mode == Mode.Push)
            {
                uiItem.OnClick += OnClickPush;
            }
            else
            {
                uiItem.OnClick += OnClickPop;
            }
        }
    }

    void OnDisable()
    {
        if (uiItem != null)
        {
            if (mode == Mode.Push)
            {
                uiItem.OnClick -= OnClickPush;
            }
            else
            {
                uiItem.OnClick -= OnClickPop;
            }
        }
    }

    void OnClickPush()
    {
        Building selection = BaseGuiContext.ActiveInstance.LastSelection;
        
        if (selection != null)
        {
            // The main reactor is never stashed, and its selection is left in place.
            if (selection.Template.TypeID == BuildingTypes.MainReactor)
            {
                return;
            }
            BaseGuiContext.ActiveInstance.ClearLastSelection();
            GameState.AddToStash( selection );
        }
    }


    void OnClickPop()
    {
        // Removes the entry at index count minus one.
        GameState.RemoveFromStash( GameState.GetStashedCount() - 1 );
    }

}
