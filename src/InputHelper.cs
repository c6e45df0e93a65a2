/*
 * Returns the first touch's screen position while any touch is active, otherwise the mouse
 * position.
 */
using UnityEngine;

public class InputHelper
{
    public static Vector2 MousePosition
    {
        get
        {
            var mousePos = (Vector2)Input.mousePosition;

            if (Input.touches.Length > 0)
            {
                mousePos = Input.touches[0].position;
            }

            return mousePos;
        }
    }
}
