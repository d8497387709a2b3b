/*
 * Static shortcut to the current screen width and height in pixels.
 */
using UnityEngine;

public static class ScreenController
{
    public static int width
    {
        get { return Screen.width; }
    }

    public static int height
    {
        get { return Screen.height; }
    }
}
