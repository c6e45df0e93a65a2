// Stand-in for the UnityEngine.Rendering enums (the engine is not rebuilt): the values set on
// materials and renderers, which draw nothing here.
using System;

namespace UnityEngine.Rendering
{
	public enum CompareFunction
	{
		Disabled = 0,
		Never = 1,
		Less = 2,
		Equal = 3,
		LessEqual = 4,
		Greater = 5,
		NotEqual = 6,
		GreaterEqual = 7,
		Always = 8
	}

	public enum StencilOp
	{
		Keep = 0,
		Zero = 1,
		Replace = 2
	}

	[Flags]
	public enum ColorWriteMask
	{
		Alpha = 1,
		Blue = 2,
		Green = 4,
		Red = 8,
		All = 15
	}

	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}
}
