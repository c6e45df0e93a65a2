/*
 * Builds a filled ellipse over the RectTransform as a triangle fan. It then adds an outer ring
 * whose vertices are fully transparent, so the rim fades out over _edgeWidth units. DrawArc fills
 * the reused _verts and _indices lists. The edge pass then extends those same lists before both go
 * to the VertexHelper in one stream.
 */
using System.Collections.Generic;
using Scripts.Core.Tools.Render;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Core.Tools.UIShapes {
    public class UICircle : UIShape {
        /// <summary>
        /// This is the distance, in local units, that the fade ring reaches past the rim along each
        /// vertex normal.
        /// </summary>
        private readonly float _edgeWidth = 1f;

        private List<int> _indices = new List<int>();
        [Range(3f, 50)] public int Sides = 10;

        private List<UIVertex> _verts = new List<UIVertex>();

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);

            // When the colour is fully transparent, the method returns before clearing, so any
            // geometry the base call left stays in place.
            if (color.a == 0) {
                return;
            }

            Vector2 center = (BottomLeft + UpRight)*0.5f;
            Vector2 radius = new Vector2(rectTransform.rect.width, rectTransform.rect.height)*0.5f;

            // Clear
            vh.Clear();
            _verts.Clear();
            _indices.Clear();
            // generate arc mesh
            DrawArc(center, radius, 0, 2*Mathf.PI, Sides, color);

            // Index 0 is the center vertex, so the loop starts at 1 and walks only the rim. For
            // each rim vertex i, a faded copy lands at index i+currentSize-1. Two triangles then
            // join rim segment i..i+1 to its copies. For example, Sides=10 gives currentSize 12
            // and rim vertices 1..11. The copies take 12..22, and i=1 emits (1,2,12) and
            // (2,13,12). The last rim vertex sits at angle 2π, on top of the first, so no
            // wrap-around segment is needed.
            if (_edgeWidth > 0) {
                int currentSize = _verts.Count;
                for (int i = 1; i < currentSize; i++) {
                    UIVertex v = _verts[i];
                    v.position += v.normal*_edgeWidth;
                    v.color.a = 0;
                    _verts.Add(v);
                    if (i != currentSize - 1) {
                        _indices.Add(i);
                        _indices.Add(i + 1);
                        _indices.Add(i + currentSize - 1);
                        _indices.Add(i + 1);
                        _indices.Add(i + currentSize);
                        _indices.Add(i + currentSize - 1);
                    }
                }
            }
            vh.AddUIVertexStream(_verts, _indices);
        }


        /// <summary>
        /// Adds a center vertex and then steps+1 rim vertices, so the first and last rim vertices
        /// coincide for a full turn. ShapeTopology.BuildTriangleFan is then called with steps and
        /// _indices to supply the fan's indices.
        /// </summary>
        private void DrawArc(Vector2 position, Vector2 radius, float from, float to, int steps, Color color) {
            float theta = (to - from)/steps;

            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            v.uv0 = new Vector2(0.5f, 0.5f);
            v.color = color;
            _verts.Add(v);

            for (int i = 0; i < steps + 1; i++) {
                float currentTheta = from + i*theta;
                float x = Mathf.Cos(currentTheta);
                float y = Mathf.Sin(currentTheta);
                // The unit direction is stored as the vertex normal, and the edge pass later
                // pushes the faded copy outward along it.
                Vector2 normal = new Vector2(x, y);

                float x2 = x*radius.x + position.x;
                float y2 = y*radius.y + position.y;
                // This maps the unit circle onto 0..1 UV space, so angle 0 gives uv (1, 0.5).
                Vector2 uv = new Vector2(x, y)*0.5f + Vector2.one*0.5f;

                v = UIVertex.simpleVert;
                v.position = new Vector2(x2, y2);
                v.uv0 = uv;
                v.color = color;
                v.normal = normal;
                _verts.Add(v);
            }
            ShapeTopology.BuildTriangleFan(steps, _indices);
        }
    }
}
