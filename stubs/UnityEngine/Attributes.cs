// Stand-in for the engine's script attributes (the engine is not rebuilt). SerializeField and
// RequireComponent are honoured by the stand-in (serialization, AddComponent); the rest are markers.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		/// <summary>
		/// Unity also has a three-type constructor that fills m_Type2. No constructor here sets it.
		/// </summary>
		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}
	}

	public class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		/// <summary>
		/// Unity keeps min and max in public fields, but this stub drops them.
		/// </summary>
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class SpaceAttribute : PropertyAttribute
	{
		public SpaceAttribute(float height)
		{
		}
	}

	public sealed class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute()
		{
		}

		public TextAreaAttribute(int minLines, int maxLines)
		{
		}
	}

	public sealed class MultilineAttribute : PropertyAttribute
	{
	}

	public sealed class HideInInspector : Attribute
	{
	}

	public sealed class ExecuteInEditMode : Attribute
	{
	}

	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	public sealed class CreateAssetMenuAttribute : Attribute
	{
	}

	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName, int order)
		{
		}
	}
}
