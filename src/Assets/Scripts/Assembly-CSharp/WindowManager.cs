/*
 * Static registry of open window objects, with a count kept in step with the list; closeAllWindows
 * sends each live window a Close message, then empties both.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowManager
{
    public static int numOpenWindows = 0;
    private static List<GameObject> winList = new List<GameObject>();

    public static void Initialize()
    {
        winList.Clear();
        numOpenWindows = 0;
    }

    /// <summary>
    /// Nothing stops a duplicate, so opening one window twice counts it twice and needs two
    /// closeWin calls.
    /// </summary>
    public static void openWin(GameObject win)
    {
        numOpenWindows++;
        winList.Add(win);
    }

    public static void closeWin(GameObject win)
    {
        // Windows never registered are ignored, and the clamp keeps the count from going below
        // zero.
        if (winList.IndexOf(win) > -1)
        {
            winList.Remove(win);
            numOpenWindows--;
            numOpenWindows = Mathf.Max(0, numOpenWindows);
        }
    }

    public static void closeAllWindows()
    {

        foreach(GameObject win in winList)
        {
            if(win != null)
                win.BroadcastMessage("Close",SendMessageOptions.DontRequireReceiver);
            else
                Debug.LogWarning("dead fish in bucket!");
        }
        winList.Clear();
        numOpenWindows = 0;
    }
}
