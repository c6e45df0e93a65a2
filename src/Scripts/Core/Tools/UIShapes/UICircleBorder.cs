/*
 * Draws a full elliptical ring of thickness Width that fits the RectTransform, split into Sides
 * segments. It skips drawing when the colour is fully transparent. Otherwise it passes center,
 * half-size radius, Width and the angles 0 to 2π to DrawUtils.DrawCone.
 */
using Assets.UIShapes.Scripts.Core.Utils;
using Scripts.Core.Tools.Render;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    public class UICircleBorder : UIShape {
        [Range(3f, 50)] public int Sides = 10;
        public float Width = 10f;

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);

            if (color.a == 0) {
                return;
            }

            Vector2 center = (BottomLeft + UpRight)*0.5f;
            Vector2 radius = new Vector2(rectTransform.rect.width, rectTransform.rect.height)*0.5f;

            DrawUtils.DrawCone(vh, center, radius, Width, from: 0f, to: 2*Mathf.PI, steps: Sides, color: color);
        }
    }
}
