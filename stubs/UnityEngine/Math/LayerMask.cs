// Stand-in for UnityEngine.LayerMask (the engine is not rebuilt): layer bit masks; with no project layer table, a new layer name gets the next free user layer (8 up).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		[SerializeField] int _mask;

		public static implicit operator int(LayerMask m) => m._mask;

		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return -1;
			}
			int i = s_names.IndexOf(name);
			if (i >= 0)
			{
				return i;
			}
			if (s_names.Count >= 32)
			{
				return -1;
			}
			s_names.Add(name);
			return s_names.Count - 1;
		}
	}
}
