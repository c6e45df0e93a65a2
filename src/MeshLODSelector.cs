/*
 * Each frame, swaps the MeshFilter's mesh for a level of detail chosen by distance from the main
 * camera. The distance is measured to this object's position or, when a parent renderer is set, to
 * the nearest point of that renderer's bounds. The level index counts the thresholds in distances
 * that lie below that distance. GetLOD looks the index up in the local mesh list first and in
 * lodGroup after that.
 */
using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(MeshFilter))]
public class MeshLODSelector : MonoBehaviour
{

    public MeshLODGroup lodGroup;

    Camera _camera = null;

    MeshFilter _meshFilter = null;

    [SerializeField]
    Renderer _parentRenderer = null;

    public Renderer ParentRenderer
    {
        get { return _parentRenderer; }
        set { _parentRenderer = value; }
    }

    // distance cache
    [SerializeField]
    Bounds _parentBounds;
    [SerializeField]
    float _distance;

    [SerializeField]
    List<Mesh> _meshes = new List<Mesh>();
    public List<float> distances = new List<float>();

    public List<Mesh> Meshes
    {
        get
        {
            return _meshes;
        }
    }

    void Start()
    {
        _meshFilter = GetComponent<MeshFilter>();
    }

    public void Update()
    {
        _camera = Camera.main;
        // With no main camera the frame is skipped and the current mesh stays.
        if (_camera == null)
        {
            return;
        }

        var pos = transform.position;
        var camPos = _camera.transform.position;

        if (_parentRenderer != null)
        {
            _parentBounds = _parentRenderer.bounds;
            pos = _parentBounds.ClosestPoint(camPos);
        }

        _distance = (pos - camPos).magnitude;

        // Ends as one past the highest index whose threshold is below the distance: with distances
        // [10, 30], a distance of 20 gives 1 and a distance of 40 gives 2.
        var mix = 0;
        for (int i = 0; i < distances.Count; i++)
        {
            if (distances[i] < _distance)
            {
                mix = i + 1;
            }
        }

        // find available/closest mesh and assign
        var mesh = GetLOD(mix);
        if (_meshFilter != null)
        {
            _meshFilter.sharedMesh = mesh;
        }
    }

    public Mesh GetLOD(int ix)
    {
        Mesh mesh = null;
        // With no lodGroup, an index past the local list gives null, which clears the filter's
        // mesh.
        if (ix < _meshes.Count)
        {
            mesh = _meshes[ix];
        }
        else if (lodGroup != null)
        {
            mesh = lodGroup.GetMeshLOD(ix);
        }
        return mesh;
    }

    public void Clear()
    {
        lodGroup = null;
        _meshes.Clear();
        distances.Clear();
    }

    public void SetMesh(Mesh mesh, int lod, float distance)
    {
        // Pads both lists with null meshes and zero distances so that index lod exists before it
        // is written.
        while (_meshes.Count - 1 < lod)
        {
            _meshes.Add(null);
        }
        while (distances.Count - 1 < lod)
        {
            distances.Add(0);
        }
        _meshes[lod] = mesh;
        distances[lod] = distance;
    }
}
