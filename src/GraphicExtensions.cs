/*
 * Turns a screen point into a world point for a UI graphic on a screen-space-camera canvas, using
 * the canvas plane distance as depth. In any other canvas mode, or without a camera, the input
 * point comes back unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GraphicExtensions
{
    public static Vector2 ScreenToWorldPoint(this Graphic graphic, Vector2 point)
    {
        Vector3 worldPoint = point;

        var canvas = graphic.canvas;
        if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            Vector3 mouse = new Vector3(point.x, point.y);
            mouse.z = canvas.planeDistance;

            if (canvas.worldCamera != null)
                worldPoint = canvas.worldCamera.ScreenToWorldPoint(mouse);
        }
        return worldPoint;
    }
}
