// Stand-in for the liquid-container asset's ContainerManager and ContainerMove (a liquid shader demo,
// not rebuilt): plain components keeping the settings that the demo's UI script sets; nothing is drawn.
using System;
using UnityEngine;

public class ContainerMove : MonoBehaviour
{
	public bool UnlockPosX;
	public bool UnlockPosZ;
}

// ------------------------------------------------------
public class ContainerManager : MonoBehaviour
{
	public LiquidSettings LiquidBehavior = new LiquidSettings();
	public ColorSettings Colors = new ColorSettings();
	public bool UseStaticAnimation;
	public bool UsePhysicsAnimation;

	[Serializable]
	public class LiquidSettings
	{
		public float Amount;
		public StaticSettings OnStaticAnimation = new StaticSettings();
		public PhysicsSettings OnPhysicsAnimation = new PhysicsSettings();
	}

	[Serializable]
	public class StaticSettings
	{
		public float SliceHeight;
		public float SliceSpeed;
	}

	[Serializable]
	public class PhysicsSettings
	{
		public float DensityMoving;
		public float DensityDirection;
		public float Weight;
	}

	[Serializable]
	public class ColorSettings
	{
		public Tint Liquid = new Tint();
		public Tint Glass = new Tint();
	}

	[Serializable]
	public class Tint
	{
		public Color Color;
	}
}
