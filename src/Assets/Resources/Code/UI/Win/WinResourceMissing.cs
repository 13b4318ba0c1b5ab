/*
 * Declares a Unity component class that defines no fields or methods.
 */
using UnityEngine;

public class WinResourceMissing : MonoBehaviour {
	
}
