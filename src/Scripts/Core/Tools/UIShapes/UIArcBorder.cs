/*
 * Draws a band of thickness Width along an elliptical arc that fits the RectTransform, between the
 * radian angles From and To. It hands center, half-size radius, Width, To, From, Sides and color
 * to DrawUtils.DrawCone in that order.
 */
using Assets.UIShapes.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    public class UIArcBorder : UIShape {
        [Range(0f, 2f*Mathf.PI)] public float From;
        public float Width = 10f;
        [Range(3f, 50)] public int Sides = 10;
        [Range(0f, 2f*Mathf.PI)] public float To = 0.5f*Mathf.PI;

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);
            Vector2 center = (BottomLeft + UpRight)*0.5f;
            Vector2 radius = new Vector2(rectTransform.rect.width, rectTransform.rect.height)*0.5f;

            DrawUtils.DrawCone(vh, center, radius, Width, To, From, Sides, color);
        }
    }
}
