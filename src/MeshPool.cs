/*
 * Pool of Unity Mesh objects built on the shared Pool base, with no clear function set here.
 */
using UnityEngine;

public class MeshPool : Pool<Mesh>
{
	public MeshPool() : base(true)
	{
	}
}
