/*
 * Shared GUI colours; Awake publishes the latest instance through ActiveInstance, which
 * SpriteTinter reads.
 */
using UnityEngine;

public class GuiColors : MonoBehaviour
{
	public static GuiColors		ActiveInstance { get; private set; }
	
	public	Color		GuiBaseColor	=	Color.yellow;
	public	Color		GuiBaseColor2	=	Color.red;
	public	Color		ColorButtonOn	=	Color.cyan;
	public	Color		ColorButtonOff	=	Color.green;
	public	Color		CategoryAlliance	=	Color.magenta;
	
	
	void Awake ()
	{
		ActiveInstance	=	this;
	}
}
