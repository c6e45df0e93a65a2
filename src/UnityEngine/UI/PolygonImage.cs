/*
 * A mesh effect that replaces a Simple Image's four-vertex quad with the polygon mesh stored in
 * its sprite, so the drawn shape follows the sprite outline. The drawn size comes from the
 * sprite's pixel size rather than the rect size, and the shape is placed around the rect center,
 * offset by the sprite pivot. Optionally, whenever LateUpdate sees a new sprite, the
 * RectTransform's pivot and size are set from the sprite and locked through a driven-properties
 * tracker.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Effects/PolygonImage", 16)]
    [RequireComponent(typeof(Image))]
    public class PolygonImage : BaseMeshEffect
    {
        [SerializeField]
        private bool _matchSpriteSizeAndPivot;
        private RectTransform _rectTransform;
        private Image _image;
        private Sprite _lastSprite;
        private DrivenRectTransformTracker _tracker;

        private List<UIVertex> _vertices = new List<UIVertex>();
        private List<int> _triangles = new List<int>();

        protected PolygonImage() { }

        protected override void Awake()
        {
            base.Awake();
            this.InitComponents();
        }

        private void InitComponents()
        {
            this._rectTransform = this.GetComponent<RectTransform>();
            this._image = this.GetComponent<Image>();
        }

        void LateUpdate()
        {
            if (this._image == null)
            {
                return;
            }

            // Only a change of sprite triggers the rect update, so it doesn't run every frame.
            if (this._lastSprite != this._image.sprite)
            {
                this._lastSprite = this._image.sprite;
                this.UpdateRectTransform();
            }
        }

        private void UpdateRectTransform()
        {
            if (this._rectTransform == null)
            {
                return;
            }

            if (this._image == null || this._image.sprite == null)
            {
                return;
            }

            if (this._matchSpriteSizeAndPivot)
            {
                Vector2 anchoredPosition = this._rectTransform.anchoredPosition;
                // The sprite pivot is in pixels. Dividing it by the sprite's rect size gives the
                // normalized pivot that the RectTransform expects.
                Vector2 pivot = new Vector2(this._image.sprite.pivot.x / this._image.sprite.rect.size.x, this._image.sprite.pivot.y / this._image.sprite.rect.size.y);
                this._rectTransform.pivot = pivot;
                this._rectTransform.sizeDelta = this._image.sprite.rect.size;
                // Writes back the anchored position saved before the pivot and size changes.
                this._rectTransform.anchoredPosition = anchoredPosition;
                // Marks pivot and size as driven so they can't be edited while this option is on.
                this._tracker.Add(this, this._rectTransform, DrivenTransformProperties.Pivot);
                this._tracker.Add(this, this._rectTransform, DrivenTransformProperties.SizeDelta);
            }
            else
            {
                this._tracker.Clear();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
            {
                return;
            }
            if (this._image.type != Image.Type.Simple)
            {
                return;
            }

            Sprite overrideSprite = this._image.overrideSprite;
            if (overrideSprite == null)
            {
                return;
            }

            // Only a four-vertex mesh is replaced; any other mesh is left as it is.
            if (vh.currentVertCount != 4)
            {
                return;
            }

            this._vertices.Clear();
            this._triangles.Clear();

            Vector2 pivot = new Vector2(0.5f, 0.5f);
            // When the rect already matches the sprite's size and pivot, the polygon is centered
            // on the rect. Otherwise the sprite's pivot is placed on the rect center.
            if (!this._matchSpriteSizeAndPivot)
            {
                pivot.x = overrideSprite.pivot.x / overrideSprite.rect.size.x;
                pivot.y = overrideSprite.pivot.y / overrideSprite.rect.size.y;
            }

            Vector2 rectMin;
            // For example, a 100×50 sprite with pixel pivot (25,25) gives pivot (0.25,0.5). Around
            // a center at (0,0), the area then runs from (-25,-25) to (75,25).
            rectMin.x = this._rectTransform.rect.center.x - overrideSprite.rect.size.x * pivot.x;
            rectMin.y = this._rectTransform.rect.center.y - overrideSprite.rect.size.y * pivot.y;

            Vector2 rectMax;
            rectMax.x = this._rectTransform.rect.center.x + overrideSprite.rect.size.x * (1f - pivot.x);
            rectMax.y = this._rectTransform.rect.center.y + overrideSprite.rect.size.y * (1f - pivot.y);

            int vertexCount = overrideSprite.vertices.Length;
            Vector2 vertsCenter = overrideSprite.bounds.center;
            Vector2 vertsScale = new Vector2
            (
                1f / overrideSprite.bounds.size.x,
                1f / overrideSprite.bounds.size.y
            );

            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vertexCount; i++)
            {
                // Maps each sprite vertex from the sprite bounds into 0–1 and then into the area
                // computed above. Each vertex keeps the sprite's own UVs and takes the image
                // color.
                float percentX = (overrideSprite.vertices[i].x - vertsCenter.x) * vertsScale.x + .5f;
                float percentY = (overrideSprite.vertices[i].y - vertsCenter.y) * vertsScale.y + .5f;
                vertex.position = new Vector2
                (
                    Mathf.Lerp(rectMin.x, rectMax.x, percentX),
                    Mathf.Lerp(rectMin.y, rectMax.y, percentY)
                );

                vertex.color = this._image.color;
                vertex.uv0 = overrideSprite.uv[i];

                this._vertices.Add(vertex);
            }

            int triangleCount = overrideSprite.triangles.Length;
            for (int i = 0; i < triangleCount; i++)
            {
                this._triangles.Add(overrideSprite.triangles[i]);
            }

            // Discards the original quad and replaces it with the sprite's vertices and triangle
            // indices.
            vh.Clear();
            vh.AddUIVertexStream(this._vertices, this._triangles);
        }
    }
}
