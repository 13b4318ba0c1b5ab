/*
 * Status strip under a unit card. It shows the unit's level, a hull bar and its slotted crystals,
 * stretches to the parent collider's width and sits just below it.
 */
using UnityEngine;

public class UnitSlotInfo : MonoBehaviour
{
	public tk2dUIProgressBar Progressbar;
	public tk2dSlicedSprite BarBg;
	public tk2dSlicedSprite Bg;
	public tk2dTextMesh LevelText;
	public GameObject repairIcon;
	public SlottedCrystalsIcon ScIcon;

	public void Setup(Unit unit, Vector3 parentColliderSize)
	{
		LevelText.text = unit.Template.Level.ToString();

		// Collider width is in world units; times 100 gives pixels, divided by the sprite's x
		// scale.
		Bg.dimensions = new Vector2(parentColliderSize.x*100/Bg.scale.x, Bg.dimensions.y);

		transform.localPosition = new Vector3(transform.localPosition.x, -parentColliderSize.y, transform.localPosition.z);

		Progressbar.slicedSpriteBar.dimensions = new Vector2(parentColliderSize.x*100-2,Progressbar.slicedSpriteBar.dimensions.y);

		Progressbar.Value = unit.BattleState.HullIntegrity;
		// The repair icon appears once hull integrity falls under half.
		repairIcon.SetActive (unit.BattleState.HullIntegrity < 0.5f);

		ScIcon.SetupUnit (unit);
	}
}
