using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A mesh's levels of detail, finest first. An index past the last gives the coarsest mesh.
/// </summary>
public class MeshLODGroup : ScriptableObject
{
	[SerializeField]
	List<Mesh> _meshLODs = new List<Mesh>();

	public int MeshLODCount {
		get { return _meshLODs.Count; }
	}

	public Mesh GetMeshLOD(int ix) {
		if(_meshLODs.Count == 0) {
			return null;
		}
		return _meshLODs[Mathf.Clamp(ix, 0, _meshLODs.Count - 1)];
	}
}
