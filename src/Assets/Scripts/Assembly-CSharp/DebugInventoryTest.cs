/// <summary>
/// Draws an inventory layout's occupation map on screen, one texel per slot, coloured by item ID.
/// OnGUI fetches the layout again only when the building ID, base slot index or mode set in the
/// inspector changes. Unit mode takes the layout that holds baseSlotIndex, and crystal mode takes
/// the inventory's single layout. The texture is rebuilt whenever the layout's dimensions differ
/// from it, for example after a crystal layout grows from 3x3 to 3x4.
/// </summary>
public class DebugInventoryTest : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private int buildingID = -1;

    [UnityEngine.SerializeField]
    private Mode mode = Mode.UnitInventory;

    [UnityEngine.SerializeField]
    private int baseSlotIndex;

    /// <summary>
    /// Screen pixels per slot in each direction.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.Range(1, 32)]
    private float magnification = 16;

    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 screenOffset = new UnityEngine.Vector2(16, 16);

    /// <summary>
    /// An item's colour is its ID modulo 8, so IDs 3 and 11 are both blue.
    /// </summary>
    private static readonly UnityEngine.Color[] colors = new UnityEngine.Color[8]
    {
        UnityEngine.Color.red,
        UnityEngine.Color.green,
        UnityEngine.Color.blue,
        UnityEngine.Color.yellow,
        UnityEngine.Color.cyan,
        UnityEngine.Color.magenta,
        UnityEngine.Color.gray,
        UnityEngine.Color.white,
    };



    /// <summary>
    /// The last applied inspector values; activeMode starts as None, so the first OnGUI with the
    /// default UnitInventory counts as a change.
    /// </summary>
    private int activeBuildingID = -1;

    private int activeBaseSlotIndex = -1;

    private Mode activeMode;

    private InventoryLayout layout;


    private UnityEngine.Texture2D TexView;

    /// <summary>
    /// Kept at width times height of the current texture so SetPixels receives one colour per
    /// texel.
    /// </summary>
    private UnityEngine.Color[] texels = new UnityEngine.Color[0];



    private void OnDestroy()
    {
        UnityEngine.Object.Destroy(TexView);
    }

    private void OnGUI()
    {
        bool changed = false;

        if (buildingID != activeBuildingID)
        {
            activeBuildingID = buildingID;
            changed = true;
        }

        if (baseSlotIndex != activeBaseSlotIndex)
        {
            activeBaseSlotIndex = baseSlotIndex;
            changed = true;
        }

        if (mode != activeMode)
        {
            activeMode = mode;
            changed = true;
        }

        // With None, nothing is drawn and the cached layout is kept.
        if (activeMode == Mode.None)
        {
            return;
        }

        if (changed)
        {
            // Cleared first, so a building without that inventory draws nothing.
            layout = null;

            if (activeMode == Mode.UnitInventory)
            {
                var inv = GameState.FetchPlayerBuildingUnitInventory(activeBuildingID);

                if (inv != null)
                {
                    layout = inv.DebugGetLayout(activeBaseSlotIndex);
                }
            }
            else
            {
                var inv = GameState.FetchPlayerBuildingCrystalInventory(activeBuildingID);

                if (inv != null)
                {
                    layout = inv.DebugGetLayout();
                }
            }
        }

        if (layout == null)
        {
            return;
        }

        if (TexView != null)
        {
            if (TexView.width != layout.WidthSlots ||
                TexView.height != layout.HeightSlots)
            {
                UnityEngine.Object.Destroy(TexView);
                TexView = null; // Destroy takes effect only at the frame's end
            }
        }

        if (TexView == null)
        {
            TexView = new UnityEngine.Texture2D(layout.WidthSlots, layout.HeightSlots, UnityEngine.TextureFormat.RGBA32, false, false);
            TexView.filterMode = UnityEngine.FilterMode.Point;
            TexView.wrapMode = UnityEngine.TextureWrapMode.Clamp;

            // Only called when the texture is created, so the array length always matches the new
            // dimensions.
            System.Array.Resize(ref texels, layout.WidthSlots * layout.HeightSlots);
        }

        var map = layout.DebugOccupationMap;

        int itemID, colorCount = colors.Length;
        for (int i = 0; i < texels.Length; ++i)
        {
            itemID = map[i];

            // IDs of zero or below mean a free slot and are drawn black.
            if (itemID <= InventoryLayout.UnoccupiedID)
            {
                texels[i] = UnityEngine.Color.black;
                continue;
            }

            texels[i] = colors[itemID % colorCount];
        }

        TexView.SetPixels(texels);
        TexView.Apply();

        UnityEngine.Rect rect = new UnityEngine.Rect();
        // A 3x3 layout at magnification 16 becomes a 48x48 rectangle at the offset (16, 16).
        rect.Set(screenOffset.x, screenOffset.y, magnification * TexView.width, magnification * TexView.height);
        UnityEngine.GUI.DrawTexture(rect, TexView, UnityEngine.ScaleMode.ScaleToFit, false, 0f);
    }



    public enum Mode
    {
        None,
        UnitInventory,
        CrystalInventory
    }
}
