/*
 * Writes the level and name labels. Unless DontChangePositions is set, it moves the name right of
 * the level by 0.14 per level character plus 0.05; level 12 shifts it 0.33.
 */
using UnityEngine;

public class LevelAndNameCombo : MonoBehaviour
{
	public		tk2dTextMesh		LevelT;
	public		tk2dTextMesh		NameT;
	public		tk2dSprite			LevelIcon;

	public	bool			DontChangePositions;


	public void Setup(int level, string name){
		LevelT.text	=	level.ToString();
		NameT.text	=	name;

		if (DontChangePositions)
			return;

		Vector3	pos		=	LevelT.transform.localPosition;
		pos.x			+=	LevelT.text.Length * 0.14f + 0.05f;
		NameT.transform.localPosition		=	pos;
	}
}
