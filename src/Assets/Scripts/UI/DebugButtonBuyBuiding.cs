/*
 * Shows a building template's name on a text mesh, and on click builds that template at the first
 * free slot of the player's base layout.
 */
using UnityEngine;

public class DebugButtonBuyBuiding : MonoBehaviour
{
    public tk2dTextMesh TextField;
    public int TypeID = -1;

    private tk2dUIItem uiItem;
    private BuildingTemplate template;
    
    void Awake()
    {
        this.uiItem = this.gameObject.GetComponent<tk2dUIItem>();

    }

    void OnEnable()
    {
        if (this.uiItem != null)
        {
            this.uiItem.OnClick += OnClickBuy;
        }

        // With no open connection, the template and label are not set, but the click handler stays
        // attached.
        if (!NetworkConnection.IsOpen())
        {
            return;
        }

        this.template = TemplateDB.GetBuildingTemplateByType(TypeID, 1);
        this.TextField.text = this.template.Name;
    }

    void OnDisable()
    {
        if (this.uiItem != null)
        {
            this.uiItem.OnClick -= OnClickBuy;
        }
    }

    void OnClickBuy()
    {
        BaseLayout layout = GameState.PlayerBaseLayout;

        int idx = layout.FindFirstUnoccupiedIndex();

        // A negative index means no free slot, so nothing is built.
        if (idx < 0)
        {
            return;
        }

        BaseConstruction.ActiveInstance.Construct(this.template, idx);
    }
}
