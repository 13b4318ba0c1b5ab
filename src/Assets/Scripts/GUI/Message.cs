/*
 * Static shortcuts that read message colours from the active OnscreenMessages instance and queue
 * messages on it, so callers need no reference of their own. Every one of them needs that instance
 * to exist.
 */
using UnityEngine;

public class Message : MonoBehaviour {
	
// Colors
	static Color defaultColor;
	
	//---------------------------------------------------------------------------------
	public static Color DefaultColor	{
		get {
			return OnscreenMessages.ActiveInstance.defaultColor;
		}
	}
	
	//---------------------------------------------------------------------------------
	public static Color AlertColor	{
		get {
			return OnscreenMessages.ActiveInstance.alertColor;
		}
	}
	
	//---------------------------------------------------------------------------------
	public static Color GreenColor	{
		get {
			return OnscreenMessages.ActiveInstance.greenColor;
		}
	}
	
// Convenience
	public static void show(string message, Color col) {
		// The message goes through Enqueue's filter, so it can be dropped.
		OnscreenMessages.ActiveInstance.Enqueue(message, col);
	}
}
