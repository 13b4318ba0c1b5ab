/// <summary>
/// A crystal is an item of the game which is used for forging weapons, increasing unit stats,
/// improving human beings and ship/defense structures. It is ubiquitous and a must have
/// commodity of the player.
/// 
/// Crystals will change the characteristics/state of buildings by using supplied components
/// to mimic the needed functionality with a dynamic flair. The design is such that crystals
/// can be attached to any of the three upper types (or, rather, to any conceivable component)
/// however, it does have rules set up. An attack crystal attached to a shield generator
/// should not have as much practical use as if it was attached to a weapon.
/// 
/// The focus of the design is to be as versitile as possible in order to support the dynamic
/// feature that is planned to be implemented. There is no ridgedity to the design of the upper
/// types, and it is designed to support functionality that is potentially possible or liikely
/// to come in consideration at a later time.
/// </summary>
public sealed class CrystalTemplate
{
	public CrystalColor Color = 0;

    public int TemplateID = -1; // don't set directly
    public int Level = -1; // don't set directly
}
