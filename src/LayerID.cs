using UnityEngine;

/// <summary>
/// Defines all layer IDs used in the game.
/// </summary>
public static class LayerID
{
    /// <summary>
    /// Default unity layer, builtin.
    /// </summary>
    public const int Default = 0;

    public const int Pickable = 8;

    public const int Hud = 9;

    public static int GetLayerMask(int layerID)
    {
        if (layerID >= 0)
            return 1 << layerID;

        return 0;
    }

    public static void SetLayerForHierarchy(GameObject parentObject, int layerID)
    {
        var tf = parentObject.transform;
        parentObject.layer = layerID;

        foreach (Transform childtf in tf)
            SetLayerForHierarchy(childtf.gameObject, layerID);
    }
}
