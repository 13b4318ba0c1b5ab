// Stands in for 2D Toolkit's tk2dTextMesh: a text that holds what is set on it.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    // No font assets: a line is taken as 0.24 world units high (a 24 pixel font at 100 pixels per unit).
    const float LineHeight = 0.24f;

    public string text = "";
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        string[] lines = (str ?? "").Split('\n');
        int longest = 0;
        foreach (string line in lines) if (line.Length > longest) longest = line.Length;
        Vector3 size = new Vector3(longest * LineHeight * 0.5f * scale.x, lines.Length * LineHeight * scale.y, 0);
        return new Bounds(new Vector3(size.x / 2, -size.y / 2, 0), size);
    }
}
