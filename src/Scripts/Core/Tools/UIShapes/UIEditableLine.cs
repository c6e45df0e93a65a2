/*
 * Draws a polyline of thickness Width through Positions with DrawUtils.DrawLine. It also runs in
 * edit mode, and it starts with a single horizontal segment 100 units long from the origin.
 */
using System.Collections.Generic;
using Assets.UIShapes.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    [ExecuteInEditMode]
    public class UIEditableLine : UIShape {
        /// <summary>
        /// The Vector3 literals convert implicitly to Vector2, dropping z.
        /// </summary>
        public List<Vector2> Positions = new List<Vector2>
        {
            new Vector3(0f, 0f),
            new Vector3(100f, 0f),
        };

        public float Width = 10f;

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);
            DrawUtils.DrawLine(vh, Positions, Width, color);
        }
    }
}
