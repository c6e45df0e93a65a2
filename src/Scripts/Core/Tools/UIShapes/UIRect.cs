/*
 * Draws a quad over the RectTransform whose four corners can each be moved by a serialized offset.
 * It skips drawing when the colour is fully transparent. Draw clears the mesh, adds four vertices
 * in a fixed corner order, and indexes them with ShapeTopology.TringleQuad(1).
 */
using System.Collections.Generic;
using System.Linq;
using Scripts.Core.Tools.Render;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    public class UIRect : UIShape {
        /// <summary>
        /// These offsets are added to the matching corner, so the quad can be skewed or tapered
        /// away from the rect.
        /// </summary>
        [SerializeField] private Vector2 _topLeftOffset;
        [SerializeField] private Vector2 _topRightOffset;
        [SerializeField] private Vector2 _bottomLeftOffset;
        [SerializeField] private Vector2 _bottomRightOffset;

        private List<UIVertex> list = new List<UIVertex>();

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);

            if (color.a == 0) {
                return;
            }

            Vector2 center = (BottomLeft + UpRight)*0.5f;
            // These are half extents, so center ± size reaches the rect's edges.
            Vector2 size = new Vector2(rectTransform.rect.width, rectTransform.rect.height)*0.5f;

            Draw(vh, center, size);
        }

        public void Draw(VertexHelper vh, Vector2 center, Vector2 size) {
            // Both buffers are cleared first so that repeated rebuilds don't pile up vertices.
            vh.Clear();
            list.Clear();

            // The vertices are added as top-left, top-right, bottom-right, bottom-left (indices 0
            // to 3), and the quad's index list relies on this order.
            AddVertex(center + new Vector2(-size.x, size.y) + _topLeftOffset,
                1);
            AddVertex(center + new Vector2(size.x, size.y) + _topRightOffset,
                2);
            AddVertex(center + new Vector2(size.x, -size.y) + _bottomRightOffset,
                3);
            AddVertex(center + new Vector2(-size.x, -size.y) + _bottomLeftOffset,
                0);

            vh.AddUIVertexStream(list, ShapeTopology.TringleQuad(1).ToList());
        }

        private void AddVertex(Vector2 position, int ix) {
            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            // The UV is the position divided by the screen size and shifted by 0.5. For example,
            // position (192,108) on a 1920×1080 screen gives uv (0.6, 0.6).
            v.uv0 = new Vector2(0.5f + position.x/UnityEngine.Screen.width, 0.5f + position.y/UnityEngine.Screen.height);

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            v.color = color;
            list.Add(v);
        }

        private void Update() {}
    }
}
