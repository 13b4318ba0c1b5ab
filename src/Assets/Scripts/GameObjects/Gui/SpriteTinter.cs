/*
 * On wake, tints an attached tk2dSprite or tk2dSlicedSprite with one of GuiColors' two base
 * colours, rebuilding the sliced sprite so the change takes effect.
 */
using UnityEngine;

public class SpriteTinter : MonoBehaviour
{
	public enum Colors
	{
		GuiBaseColor,
		GuiBaseColor2
	}

	public Colors TintColor;
	
	void Awake ()
	{
		// With no GuiColors instance awake yet, the sprite keeps its own colour.
		if(GuiColors.ActiveInstance==null)
			return;
		
		Color col=GuiColors.ActiveInstance.GuiBaseColor;
		
		if(TintColor==Colors.GuiBaseColor2)
			col=GuiColors.ActiveInstance.GuiBaseColor2;
		
		tk2dSprite spt=GetComponent<tk2dSprite>();
		if(spt!=null)
			spt.color=col;

		tk2dSlicedSprite sliced=GetComponent<tk2dSlicedSprite>();
		if(sliced!=null)
		{
			sliced.color=col;
			sliced.Build();
		}
	}
}
