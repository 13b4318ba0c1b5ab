/// <summary>
/// The colour of a crystal (the color of the crystal templates, 1 to 3).
/// </summary>
public enum CrystalColor
{
    Red = 1,
    Green = 2,
    Blue = 3
}
