/*
 * Draws a polyline of thickness Width through Positions with DrawUtils.DrawLine. Positions has no
 * initial value here.
 */
using System.Collections.Generic;
using Assets.UIShapes.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    public class UILine : UIShape {
        public List<Vector2> Positions;

        public float Width = 10f;

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);

            DrawUtils.DrawLine(vh, Positions, Width, color);
        }
    }
}
