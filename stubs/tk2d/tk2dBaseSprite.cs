// Stands in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dClippedSprite, tk2dSpriteDefinition): no art, they hold what is set on them.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    // No sprite collections here: every sprite shows a blank definition with empty bounds.
    public tk2dSpriteDefinition CurrentSprite { get; } = new tk2dSpriteDefinition();
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions;

    // Rebuilds the mesh in 2D Toolkit; nothing is drawn here.
    public void Build() { }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    public Vector2 clipTopRight = Vector2.one;
}

public class tk2dSpriteDefinition
{
    public Vector3[] boundsData = { Vector3.zero, Vector3.zero };
}
