// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text, VertexHelper, the mesh and
// material hooks; the engine is not rebuilt): they keep what is set on them and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color _color = Color.white;
		[SerializeField] bool _raycastTarget = true;

		public virtual Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return _raycastTarget; }
			set { _raycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		/// <summary>The nearest enabled Canvas at or above this object.</summary>
		public Canvas canvas
		{
			get
			{
				for (var t = transform; t != null; t = t.parent)
				{
					var c = t.GetComponent<Canvas>();
					if (c != null && c.enabled)
					{
						return c;
					}
				}
				return null;
			}
		}

		public virtual void SetMaterialDirty()
		{
		}

		protected virtual void UpdateGeometry()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	// ------------------------------------------------------
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Filled = 3
		}

		[SerializeField] Sprite _sprite;
		[SerializeField] Type _type;
		[SerializeField] float _fillAmount = 1f;
		Sprite _overrideSprite;

		public Sprite sprite
		{
			get { return _sprite; }
			set { _sprite = value; }
		}

		/// <summary>The sprite shown: the override when one is set, else the sprite.</summary>
		public Sprite overrideSprite
		{
			get { return _overrideSprite != null ? _overrideSprite : _sprite; }
			set { _overrideSprite = value; }
		}

		public Type type
		{
			get { return _type; }
			set { _type = value; }
		}

		public float fillAmount
		{
			get { return _fillAmount; }
			set { _fillAmount = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture _texture;

		public Texture texture
		{
			get { return _texture; }
			set { _texture = value; }
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string _text = "";

		public virtual string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}
	}

	// ------------------------------------------------------
	// A mesh being built: vertices and triangle indices. Indices of an added stream count from the
	// stream's own first vertex.
	public class VertexHelper
	{
		readonly List<UIVertex> _vertices = new List<UIVertex>();
		readonly List<int> _indices = new List<int>();

		public int currentVertCount
		{
			get { return _vertices.Count; }
		}

		public void Clear()
		{
			_vertices.Clear();
			_indices.Clear();
		}

		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int first = _vertices.Count;
			_vertices.AddRange(verts);
			foreach (int i in indices)
			{
				_indices.Add(first + i);
			}
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		protected BaseMeshEffect()
		{
		}

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	// ------------------------------------------------------
	// Stencil masking only changes how things are drawn: there are no Mask components here.
	public static class MaskUtilities
	{
		public static void NotifyStencilStateChanged(Component mask)
		{
		}

		/// <summary>The outermost Canvas at or above the transform.</summary>
		public static Transform FindRootSortOverrideCanvas(Transform start)
		{
			Transform root = null;
			for (var t = start; t != null; t = t.parent)
			{
				if (t.GetComponent<Canvas>() != null)
				{
					root = t;
				}
			}
			return root;
		}

		public static int GetStencilDepth(Transform transform, Transform stopAfter)
		{
			return 0;
		}
	}

	public static class StencilMaterial
	{
		public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask)
		{
			return baseMat;
		}

		public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask, int readMask, int writeMask)
		{
			return baseMat;
		}

		public static void Remove(Material customMat)
		{
		}
	}
}
