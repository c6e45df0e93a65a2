/*
 * Gathers mesh data into one buffer per level of detail and bakes each buffer into meshes taken
 * from a mesh pool. Baking happens either all at once or one mesh per call. Each baked mesh is
 * then placed on a pooled GameObject with a filter, a renderer and an LOD selector. Callers append
 * first, then prebake, bake and spawn renderers. Clear resets the LODs and the time-sliced bake
 * cursor.
 */
using System;
using System.Collections.Generic;
using static Belvivia.MeshUtility;
using UnityEngine.SceneManagement;
using UnityEngine;



[System.Serializable]
public class DynamicMesh
{
	/// <summary>
	/// Holds the appended mesh data for one level of detail and the meshes baked from it.
	/// BakedMeshCount comes from the data buffer, while BakedMeshes lists what was actually baked.
	/// </summary>
	protected class LOD
	{
        public int lodIx;

        private MeshStuff _meshStuff = new MeshStuff();
        public int BakedMeshCount => _meshStuff.BakedMeshCount;
        private List<Mesh> _bakedMeshes = new List<Mesh>();
        public List<Mesh> BakedMeshes => _bakedMeshes;

		public LOD()
		{
		}

		public void Clear()
		{
            _meshStuff.Clear();
			_bakedMeshes.Clear();
		}

		public void Append(MeshStuff meshStuff, Matrix4x4 matrix)
		{
			if (_meshStuff == null)
			{
				_meshStuff = new MeshStuff();
			}
			_meshStuff.Append(meshStuff, matrix);
		}

		public void Append(
            MeshStuff meshStuff,
            Vector3 position,
            Quaternion rotation,
            Vector3 scale)
		{
			if (_meshStuff == null)
			{
				_meshStuff = new MeshStuff();
			}
            _meshStuff.Append(meshStuff, position, rotation, scale);
		}

        public void Prebake()
        {
            if (_meshStuff == null)
                return;

            _meshStuff.Prebake();
        }

        public void Bake(
			MeshPool meshPool,
			bool recalculateNormals
		)
		{
			if (_meshStuff == null)
			{
				return;
			}

            for (var i = 0; i < _meshStuff.BakedMeshCount; i++)
            {
                Bake(meshPool, i, recalculateNormals);
            }
		}

        public void Bake(
			MeshPool meshPool,
            int meshIx,
			bool recalculateNormals
		)
        {
            if (_meshStuff == null)
                return;
            
            // Meshes taken by the bake are found as the entries added to the pool's active list
            // between its count before the call and its count after.
            var countBefore = meshPool.Active.Count;
            _meshStuff.Bake(meshPool, meshIx, recalculateNormals);

            var countAfter = meshPool.Active.Count;
            for (var i = countBefore; i < countAfter; i++)
            {
                var m = meshPool.Active[i];
                _bakedMeshes.Add(m);
                m.name = "LOD " + lodIx;
            }
        }
    }

	private Pool<LOD> _lods;
	private int _bakingLOD;
	private int _bakingLODMesh;

	public DynamicMesh()
	{
		// LOD.Clear is given to the pool as its clear callback, which empties both the buffer and
		// the baked list.
		_lods = new Pool<LOD>(true);
		_lods.ClearFunc = (item) => {
			item.Clear();
		};
	}

	public void Clear()
    {
		_lods.Clear();
		_bakingLOD = 0;
		_bakingLODMesh = 0;
    }

	private LOD GetLOD(int lodIx)
	{
		// Takes pooled LODs until index lodIx exists. Each new LOD is numbered by its position in
		// the active list.
		while (lodIx >= _lods.Active.Count)
		{
			var newLOD = _lods.Take();
			newLOD.lodIx = _lods.Active.Count - 1;
		}
		return _lods.Active[lodIx];
	}

    private static Action<LOD>	wr;
    public void AppendLODs(
		MeshStuffPool meshStuffPool,
		Vector3 position,
		Quaternion rotation,
		Vector3 scale)
    {
		// Entry i of the MeshStuff pool is appended to LOD i, so the source pool's order defines
		// the LOD levels.
		for (var i = 0; i < meshStuffPool.Active.Count; i++)
		{
			var lod = GetLOD(i);
			lod.Append(meshStuffPool.Active[i], position, rotation, scale);
		}
    }

    public void Prebake()
    {
        for(var i = 0; i < _lods.Active.Count; i++)
        {
            _lods.Active[i].Prebake();
        }
    }

    public void Bake(
		MeshPool meshPool,
		bool recalculateNormals
	)
	{
		for (var i = 0; i < _lods.Active.Count; i++)
		{
			var lod = _lods.Active[i];
            lod.Bake(meshPool, recalculateNormals);
		}
	}

	public bool BakeTimeSliced(
        MeshPool meshPool,
		bool recalculateNormals
    )
    {
		// Each call bakes at most one mesh and advances the cursor. With two LODs holding 2 and 1
		// meshes, the calls return false, false, true, and the cursor then resets so the next call
		// starts over. With no LODs, the first call returns true.
		var allDone = false;

        if (_bakingLOD < _lods.Active.Count) {
			var lod = _lods.Active[_bakingLOD];
            if(_bakingLODMesh < lod.BakedMeshCount)
            {
                lod.Bake(meshPool, _bakingLODMesh, recalculateNormals);
                _bakingLODMesh++;
            }

			// A LOD with no meshes is passed over here, in the same call.
			if(_bakingLODMesh == lod.BakedMeshCount)
            {
                _bakingLOD++;
                _bakingLODMesh = 0;
            }
        }

        if (_bakingLOD == _lods.Active.Count)
        {
            allDone = true;
            _bakingLOD = 0;
            _bakingLODMesh = 0;
        }

        return allDone;
    }

    private void BakeStep(
        MeshPool meshPool,
        int lodIx,
        int meshIx,
        bool recalculateNormals)
    {
        var lod = _lods.Active[lodIx];
        if (meshIx < lod.BakedMeshCount)
        {
            lod.Bake(meshPool, meshIx, recalculateNormals);
        }

        for(var j = 0; j < lod.BakedMeshes.Count; j++)
        {
            lod.BakedMeshes[j].name = "LOD " + lodIx;
        }
    }

    public void SpawnMeshRenderers(
		PrefabPool<Transform> gameObjectPool,
		Material material,
		Transform parent)
	{
		// Objects already active in the pool before this call are left alone, because index
		// lookups start after them.
		var ixOffset = gameObjectPool.Active.Count;
		for (var lodIx = 0; lodIx < _lods.Active.Count; lodIx++)
		{
			var lod = _lods.Active[lodIx];
			var count = 0;
			for (var i = 0; i < lod.BakedMeshes.Count; i++)
			{
				var mesh = lod.BakedMeshes[i];

				GameObject go = null;
				var ix = ixOffset + count;
				if (ix < gameObjectPool.Active.Count)
				{
					go = gameObjectPool.Active[ix].gameObject;
				}
				else
				{
					go = gameObjectPool.Take().gameObject;
				}
				go.SetActive(true);
				go.name = "Mesh Renderer";
				go.transform.SetParent(parent, false);
				var mf = go.GetComponent<MeshFilter>();
				if(mf == null)
				{
					mf = go.AddComponent<MeshFilter>();
				}
				var mr = go.GetComponent<MeshRenderer>();
				if(mr == null)
				{
					mr = go.AddComponent<MeshRenderer>();
				}
				var mlod = go.GetComponent<MeshLODSelector>();
                if (mlod == null)
                {
                    mlod = go.AddComponent<MeshLODSelector>();
                }
                // The value passed to SetMesh is 150, 250 and 400 for LODs 0, 1 and 2, and 0 for
                // any higher LOD.
                var min = 0f;
                if(lodIx == 0)
                {
                    min = 150;
                }
                if (lodIx == 1)
                {
                    min = 250;
                }
                if (lodIx == 2)
                {
                    min = 400;
                }
				mlod.SetMesh(mesh, lodIx, min);
				mr.material = material;
				count++;
			}
		}
	}
}
