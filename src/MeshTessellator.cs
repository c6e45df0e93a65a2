/*
 * Collects 2D outlines, each tagged as an open line or a closed polygon, and turns them into
 * triangle lists. DoTesselation stitches exactly two equal-length lines into a strip; in every
 * other case it fills all outlines with LibTessDotNet's even-odd rule. DoExtrude instead raises
 * each edge into a vertical wall of a given height. Output goes to caller lists, fresh arrays or a
 * MeshStuff, and AppendSubMesh merges arrays into a Unity Mesh as a submesh. A 2D point (x, y)
 * becomes (x, positionZ, y); the outline list, uvScale, uvOffset and positionZ persist across
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Belvivia;
using LibTessDotNet;

public class MeshTessellator
{
    /// <summary>
    /// Kept in the order added; the stitching path reads entry 0 as the outer edge and entry 1 as
    /// the inner one.
    /// </summary>
    List<TessPolygon> _tessPolygons = new List<TessPolygon>();
    public Vector2 uvScale = new Vector2(1.0f, 1.0f);
    public Vector2 uvOffset = new Vector2(0.0f, 0.0f);
    // used for extrusion
    public float positionZ = 0.0f;

    // reusable/best avoid using for anything
    List<Vector3> _scratchVertices = new List<Vector3>();
    /// <summary>
    /// Shared by the instance AppendSubMesh and cleared at the start of each call, so their
    /// contents mean nothing outside it; the static overload allocates its own lists instead.
    /// </summary>
    List<Vector2> _scratchUVs = new List<Vector2>();
    List<int> _scratchIndices = new List<int>();

    /// <summary>
    /// Only DoExtrude and the stitching test read the type; the general tessellation closes every
    /// outline regardless.
    /// </summary>
    public enum PathType
    {
        /// open path where a polygon outline isnt traced
        Line,
        /// closed path where the end connects to the beginning
        Polygon
    }

    public void Clear()
    {
        _tessPolygons.Clear();
    }

    public TessPolygon AddPolygon(Polygon2D polygon, PathType type)
    {
        // A null polygon is logged and skipped, adding nothing and returning null.
        if (polygon == null)
        {
            Debug.LogError("Invalid polygon passed to MeshTesselator.AddPolygon");
            return null;
        }
        var tessPolygon = new TessPolygon();
        tessPolygon.polygon = polygon;
        tessPolygon.type = type;
        _tessPolygons.Add(tessPolygon);

        // The returned entry lets the caller change its type after adding.
        return tessPolygon;
    }

    public void AddPolygons(List<Polygon2D> polygons, PathType type)
    {
        if (polygons == null)
        {
            Debug.LogError("Invalid polygons passed to MeshTesselator.AddPolygons");
            return;
        }

        // Null entries each log an error through AddPolygon and are skipped.
        for (int i = 0; i < polygons.Count; i++)
        {
            AddPolygon(polygons[i], type);
        }
    }

    public void AddPath(List<Vector2> path, PathType type)
    {
        var polygon = new Polygon2D();
        polygon.SetPath(path);
        AddPolygon(polygon, type);
    }

    public void AddPaths(List<List<Vector2>> paths, PathType type)
    {
        for (int i = 0; i < paths.Count; i++)
        {
            AddPath(paths[i], type);
        }
    }

    /// <summary>
    /// A negative subMesh asks AppendSubMesh for the first empty one. When tessellation yields no
    /// triangles the mesh is left untouched and the given subMesh is returned, possibly still
    /// negative.
    /// </summary>
    public int Tessellate(Mesh mesh, int subMesh = -1)
    {
        Vector3[] tessVertices;
        Vector2[] tessUVs;
        int[] tessIndices;

        if (DoTesselation(out tessVertices, out tessUVs, out tessIndices))
        {
            subMesh = AppendSubMesh(mesh, tessVertices, tessUVs, tessIndices, subMesh);
        }

        return subMesh;
    }

    public int AppendSubMesh(Mesh mesh, List<Vector3> vertices, List<Vector2> uvs, List<int> indices, int subMesh)
    {
        // If no submesh is empty the loop ends at subMeshCount, so the data goes into a new
        // submesh after the others.
        if (subMesh < 0)
        {
            // find first empty submesh
            for (subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
            {
                var submeshIndices = mesh.GetIndices(subMesh);
                if (submeshIndices.Length == 0)
                {
                    break;
                }
            }
        }

        _scratchVertices.Clear();
        for (int ix = 0; ix < mesh.vertices.Length; ix++)
        {
            _scratchVertices.Add(mesh.vertices[ix]);
        }
        for (int ix = 0; ix < vertices.Count; ix++)
        {
            _scratchVertices.Add(vertices[ix]);
        }

        _scratchUVs.Clear();
        for (int ix = 0; ix < mesh.uv.Length; ix++)
        {
            _scratchUVs.Add(mesh.uv[ix]);
        }
        for (int ix = 0; ix < uvs.Count; ix++)
        {
            _scratchUVs.Add(uvs[ix]);
        }

        // The chosen submesh keeps its existing triangles, and the new ones follow them.
        _scratchIndices.Clear();
        if (subMesh < mesh.subMeshCount)
        {
            var submeshIndices = mesh.GetTriangles(subMesh);
            for (int ix = 0; ix < submeshIndices.Length; ix++)
            {
                _scratchIndices.Add(submeshIndices[ix]);
            }
        }
        for (int ix = 0; ix < indices.Count; ix++)
        {
            // New vertices sit after the existing ones, so each index is shifted by the old vertex
            // count: with 4 existing vertices, new indices 0, 1, 2 become 4, 5, 6. This reads
            // mesh.vertices before SetVertices below; setting the vertices first would shift by
            // the new count.
            _scratchIndices.Add(mesh.vertices.Length + indices[ix]);
        }

        // The submesh count is raised before SetTriangles so that an index past the old count can
        // be written.
        mesh.subMeshCount = Mathf.Max(mesh.subMeshCount, subMesh + 1);
        mesh.SetVertices(_scratchVertices);
        mesh.SetUVs(0, _scratchUVs);
        mesh.SetTriangles(_scratchIndices, subMesh);

        return subMesh;
    }

    /// <summary>
    /// Performs the same merge as the instance overload, taking arrays and allocating fresh lists
    /// instead of using the scratch lists.
    /// </summary>
    public static int AppendSubMesh(Mesh mesh, Vector3[] vertices, Vector2[] uvs, int[] indices, int subMeshIndex)
    {

        if (subMeshIndex < 0)
        {
            // find first empty submesh
            for (subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
            {
                var submeshIndices = mesh.GetIndices(subMeshIndex);
                if (submeshIndices.Length == 0)
                {
                    break;
                }
            }
        }

        var newVertices = new List<Vector3>(mesh.vertices.Length + vertices.Length);
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            newVertices.Add(mesh.vertices[i]);
        }
        for (int i = 0; i < vertices.Length; i++)
        {
            newVertices.Add(vertices[i]);
        }

        var newUVs = new List<Vector2>(mesh.uv.Length + uvs.Length);
        for (int i = 0; i < mesh.uv.Length; i++)
        {
            newUVs.Add(mesh.uv[i]);
        }
        for (int i = 0; i < uvs.Length; i++)
        {
            newUVs.Add(uvs[i]);
        }

        var newIndices = new List<int>(indices.Length);
        if (subMeshIndex < mesh.subMeshCount)
        {
            var submeshIndices = mesh.GetTriangles(subMeshIndex);
            for (int i = 0; i < submeshIndices.Length; i++)
            {
                newIndices.Add(submeshIndices[i]);
            }
        }
        for (int i = 0; i < indices.Length; i++)
        {
            newIndices.Add(mesh.vertices.Length + indices[i]);
        }

        mesh.subMeshCount = Mathf.Max(mesh.subMeshCount, subMeshIndex + 1);
        mesh.SetVertices(newVertices);
        mesh.SetUVs(0, newUVs);
        mesh.SetTriangles(newIndices, subMeshIndex);

        return subMeshIndex;
    }

    /// <summary>
    /// Uses the outline's stored vertex UV when vertex data reaches this index, and otherwise the
    /// 2D position itself. The offset is added before scaling, so position (2, 3) with offset (1,
    /// 0) and scale (0.5, 0.5) gives (1.5, 1.5).
    /// </summary>
    Vector2 GenerateUV(Vector2 position, List<Polygon2D.Vertex> vertices, int index)
    {
        var uv = Vector2.zero;
        if (vertices != null && index < vertices.Count)
        {
            uv = vertices[index].uv;
        }
        else
        {
            uv = position;
        }
        uv += uvOffset;
        uv.x *= uvScale.x;
        uv.y *= uvScale.y;
        return uv;
    }

    /// <summary>
    /// Pairs point i of the outer path with point i of the inner path and fills each pair of
    /// neighbouring pairs with a quad. There is no closing segment, so paths of 3 points give 2
    /// quads. Each quad gets its own 4 vertices, none shared with the next.
    /// </summary>
    bool DoSimpleStitching(List<Vector3> outVertices, List<Vector2> outUVs, List<int> outIndices)
    {
        var outerPath = (List<Vector2>)_tessPolygons[0].polygon.Path;
        var outerVertices = _tessPolygons[0].polygon.vertices;
        var innerPath = (List<Vector2>)_tessPolygons[1].polygon.Path;
        var innerVertices = _tessPolygons[1].polygon.vertices;

        // extrude (this is very similar to linear sweeping)
        for (int i = 0; i < outerPath.Count - 1; i++)
        {
            var outerPoint = outerPath[i];
            var innerPoint = innerPath[i];
            var outerPointNext = outerPath[i + 1];
            var innerPointNext = innerPath[i + 1];

            outVertices.Add(new Vector3(outerPoint.x, positionZ, outerPoint.y));
            outVertices.Add(new Vector3(innerPoint.x, positionZ, innerPoint.y));
            outVertices.Add(new Vector3(outerPointNext.x, positionZ, outerPointNext.y));
            outVertices.Add(new Vector3(innerPointNext.x, positionZ, innerPointNext.y));
            // Indices count back from the list end, so they stay correct when the lists already
            // hold data. Outer i, outer i+1 and inner i form the first triangle; outer i+1, inner
            // i+1 and inner i form the second.
            outIndices.Add(outVertices.Count - 1 - 3);
            outIndices.Add(outVertices.Count - 1 - 1);
            outIndices.Add(outVertices.Count - 1 - 2);
            outIndices.Add(outVertices.Count - 1 - 1);
            outIndices.Add(outVertices.Count - 1 - 0);
            outIndices.Add(outVertices.Count - 1 - 2);

            // Index i+1 picks the stored UV of the next path point, matching the vertex added for
            // it.
            outUVs.Add(GenerateUV(outerPoint, outerVertices, i));
            outUVs.Add(GenerateUV(innerPoint, innerVertices, i));
            outUVs.Add(GenerateUV(outerPointNext, outerVertices, i + 1));
            outUVs.Add(GenerateUV(innerPointNext, innerVertices, i + 1));
        }

        return true;
    }

    /// <summary>
    /// Builds the same strip as the list overload in local lists sized from the outer path length,
    /// then returns them as arrays.
    /// </summary>
    bool DoSimpleStitching(out Vector3[] outVertices, out Vector2[] outUVs, out int[] outIndices)
    {
        var pathCount = _tessPolygons[0].polygon.Path.Count;
        var tempOutVertices = new List<Vector3>(pathCount * 2);
        var tempOutUVs = new List<Vector2>(pathCount * 2);
        var tempOutIndices = new List<int>(pathCount * 3);

        var outerPath = (List<Vector2>)_tessPolygons[0].polygon.Path;
        var outerVertices = _tessPolygons[0].polygon.vertices;
        var innerPath = (List<Vector2>)_tessPolygons[1].polygon.Path;
        var innerVertices = _tessPolygons[1].polygon.vertices;

        // extrude (this is very similar to linear sweeping)
        for (int i = 0; i < outerPath.Count - 1; i++)
        {
            var outerPoint = outerPath[i];
            var innerPoint = innerPath[i];
            var outerPointNext = outerPath[i + 1];
            var innerPointNext = innerPath[i + 1];

            tempOutVertices.Add(new Vector3(outerPoint.x, positionZ, outerPoint.y));
            tempOutVertices.Add(new Vector3(innerPoint.x, positionZ, innerPoint.y));
            tempOutVertices.Add(new Vector3(outerPointNext.x, positionZ, outerPointNext.y));
            tempOutVertices.Add(new Vector3(innerPointNext.x, positionZ, innerPointNext.y));
            tempOutIndices.Add(tempOutVertices.Count - 1 - 3);
            tempOutIndices.Add(tempOutVertices.Count - 1 - 1);
            tempOutIndices.Add(tempOutVertices.Count - 1 - 2);
            tempOutIndices.Add(tempOutVertices.Count - 1 - 1);
            tempOutIndices.Add(tempOutVertices.Count - 1 - 0);
            tempOutIndices.Add(tempOutVertices.Count - 1 - 2);

            tempOutUVs.Add(GenerateUV(outerPoint, outerVertices, i));
            tempOutUVs.Add(GenerateUV(innerPoint, innerVertices, i));
            tempOutUVs.Add(GenerateUV(outerPointNext, outerVertices, i + 1));
            tempOutUVs.Add(GenerateUV(innerPointNext, innerVertices, i + 1));
        }

        outVertices = tempOutVertices.ToArray();
        outUVs = tempOutUVs.ToArray();
        outIndices = tempOutIndices.ToArray();

        return true;
    }

    /// <summary>
    /// Called by the tessellator when it creates a vertex where edges cross; it blends the uv, z
    /// and col of the four source vertices by their weights. If any source lacks vertex data it
    /// returns null, and DoTesselation then derives that vertex's UV from its position and colors
    /// it white.
    /// </summary>
    static object VertexCombine(Vec3 position, object[] data, float[] weights)
    {
        if (data[0] == null || data[1] == null || data[2] == null || data[3] == null)
        {
            return null;
        }

        var newVertex = new Polygon2D.Vertex();
        for (int i = 0; i < 4; i++)
        {
            newVertex.uv += ((Polygon2D.Vertex)data[i]).uv * weights[i];
            newVertex.z += ((Polygon2D.Vertex)data[i]).z * weights[i];
            newVertex.col += ((Polygon2D.Vertex)data[i]).col * weights[i];
        }

        return newVertex;
    }

    public bool DoTesselation(MeshUtility.MeshStuff meshStuff)
    {
        return DoTesselation(meshStuff.Vertices, meshStuff.UVs, meshStuff.Indices, meshStuff.Colors);
    }

    public bool DoTesselation(List<Vector3> outVertices, List<Vector2> outUVs, List<int> outIndices, List<Color32> outColors = null)
    {
        // Two open lines with the same point count are stitched directly, bypassing the
        // tessellator, and this path always reports success.
        if (_tessPolygons.Count == 2 &&
            _tessPolygons[0].type == PathType.Line &&
            _tessPolygons[1].type == PathType.Line &&
            _tessPolygons[0].polygon.Path.Count == _tessPolygons[1].polygon.Path.Count)
        {
            return DoSimpleStitching(outVertices, outUVs, outIndices);
        }

        var tess = new Tess();

        for (int i = 0; i < _tessPolygons.Count; i++)
        {
            AddTessPolygon(tess, _tessPolygons[i]);
        }

        // Even-odd filling makes an area covered by two outlines a hole, so a contour inside
        // another cuts it out whatever its direction; the 3 asks for triangles.
        tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3, VertexCombine);

        for (int i = 0; i < tess.VertexCount; i++)
        {
            Vec3 pos = tess.Vertices[i].Position;
            // The tessellator's Y becomes Unity's z, and its Z, which is positionZ, becomes the
            // height.
            Vector3 vert = new Vector3(pos.X, pos.Z, pos.Y);
            var uv = Vector2.zero;
            var col = Color.white;

            if (tess.Vertices[i].Data != null)
            {
                var vertexInfo = (Polygon2D.Vertex)tess.Vertices[i].Data;
                uv = vertexInfo.uv;
                // The stored vertex z replaces the height, so outlines can carry a per-point
                // elevation through tessellation.
                vert.y = vertexInfo.z;
                col = vertexInfo.col;
            }
            else
            {
                uv = Handy.Vector3DToVector2D(vert);
            }

            outVertices.Add(vert);

            uv += uvOffset;
            uv.x *= uvScale.x;
            uv.y *= uvScale.y;
            outUVs.Add(uv);

            if (outColors != null)
            {
                outColors.Add(col);
            }
        }

        if (tess.ElementCount > 0)
        {
            // Swapping Y and Z mirrors the geometry, which flips each triangle's winding;
            // reversing the whole element array reverses the vertex order within every triangle
            // and so restores it.
            Array.Reverse(tess.Elements);
            for (int i = 0; i < tess.Elements.Length; i++)
            {
                outIndices.Add(tess.Elements[i]);
            }
        }

        // Returns true only when at least one triangle was produced.
        return tess.ElementCount > 0 ? true : false;
    }

    public bool DoTesselation(out Vector3[] outVertices, out Vector2[] outUVs, out int[] outIndices)
    {
        var _outVertices = new List<Vector3>();
        var _outUVs = new List<Vector2>();
        var _outIndices = new List<int>();

        // The arrays stay null unless tessellation produced triangles.
        outVertices = null;
        outUVs = null;
        outIndices = null;

        var success = DoTesselation(_outVertices, _outUVs, _outIndices);
        if (success)
        {
            outVertices = _outVertices.ToArray();
            outUVs = _outUVs.ToArray();
            outIndices = _outIndices.ToArray();
        }

        return success;
    }

    public void DoExtrude(float height, MeshUtility.MeshStuff meshStuff, bool flipCulling = false)
    {
        DoExtrude(height, meshStuff.Vertices, meshStuff.UVs, meshStuff.Indices, meshStuff.Colors, flipCulling);
    }

    /// <summary>
    /// For each outline edge, emits a vertical quad from positionZ up to positionZ + height, with
    /// four fresh vertices. Closed polygons wrap from the last point back to the first, while open
    /// lines stop one edge short. A closed square of 4 points gives 4 quads, 16 vertices and 24
    /// indices; as a line it gives 3 quads.
    /// </summary>
    public void DoExtrude(float height, List<Vector3> outVertices, List<Vector2> outUVs, List<int> outIndices, List<Color32> outColors = null, bool flipCulling = false)
    {
        var vertexCount = 0;
        for (int i = 0; i < _tessPolygons.Count; i++)
        {
            vertexCount += _tessPolygons[i].polygon.Path.Count;
        }

        for (int p = 0; p < _tessPolygons.Count; p++)
        {
            var polygon = _tessPolygons[p].polygon;
            for (int i = 0; i < polygon.Path.Count; i++)
            {
                // probably need a nicer way to check if we should break loop based on type
                if ((_tessPolygons[p].type == PathType.Line) && (i == polygon.Path.Count - 1))
                {
                    continue;
                }

                // Line (quad)
                // 2 -- 4
                // 1 -- 3

                var i0 = i;                           // index offset this quad in outIndices
                // The modulo wraps the last point of a closed polygon back to point 0.
                var i1 = (i + 1) % polygon.Path.Count;  // index offset the next quad in outIndices

                // positions
                // 1
                var p0 = polygon.Path[i0];
                // 2
                var p1 = polygon.Path[i0];
                // 3
                var p2 = polygon.Path[i1];
                // 4
                var p3 = polygon.Path[i1];

                // vertices
                outVertices.Add(new Vector3(p0.x, positionZ, p0.y));
                // Vertex order per quad is bottom i, top i, bottom next, top next; each bottom and
                // top pair shares one 2D point and differs only in height.
                outVertices.Add(new Vector3(p1.x, positionZ + height, p1.y));
                outVertices.Add(new Vector3(p2.x, positionZ, p2.y));
                outVertices.Add(new Vector3(p3.x, positionZ + height, p3.y));
                // The first triangle is bottom i, bottom next, top i, and the second is bottom
                // next, top next, top i. Both are counted back from the list end, so earlier
                // contents are respected.
                outIndices.Add(outVertices.Count - 4);
                outIndices.Add(outVertices.Count - 2);
                outIndices.Add(outVertices.Count - 3);
                outIndices.Add(outVertices.Count - 2);
                outIndices.Add(outVertices.Count - 1);
                outIndices.Add(outVertices.Count - 3);

                // UVs
                var u0 = 0.0f;
                // Each wall quad maps the full 0..1 UV square, with u along the edge and v up the
                // wall, independent of edge length and uvScale.
                var u2 = 1.0f;
                // 1
                outUVs.Add(new Vector2(u0, 0));
                // 2
                outUVs.Add(new Vector2(u0, 1));
                // 3
                outUVs.Add(new Vector2(u2, 0));
                // 4
                outUVs.Add(new Vector2(u2, 1));

                // colors
                if (outColors != null)
                {
                    // Both ends' colors come from the outline's vertex data and are repeated for
                    // bottom and top.
                    if (polygon.HasValidVertices())
                    {
                        outColors.Add(polygon.vertices[i0].col);
                        outColors.Add(polygon.vertices[i0].col);
                        outColors.Add(polygon.vertices[i1].col);
                        outColors.Add(polygon.vertices[i1].col);
                    }
                    else
                    {
                        // White for an outline without vertex data, as DoTesselation gives, so
                        // there is one color per vertex.
                        for (int c = 0; c < 4; c++)
                        {
                            outColors.Add(Color.white);
                        }
                    }
                }
            }
        }

        if (flipCulling == true)
        {
            // Reversing flips the winding of every triangle, but it reverses the whole list,
            // including any indices it held before this call.
            outIndices.Reverse();
        }
    }

    /// <summary>
    /// Array form without colors and without the culling flip.
    /// </summary>
    public void DoExtrude(float height, out Vector3[] outVertices, out Vector2[] outUVs, out int[] outIndices)
    {
        var _outVertices = new List<Vector3>();
        var _outUVs = new List<Vector2>();
        var _outIndices = new List<int>();

        DoExtrude(height, _outVertices, _outUVs, _outIndices);

        outVertices = _outVertices.ToArray();
        outUVs = _outUVs.ToArray();
        outIndices = _outIndices.ToArray();
    }

    /// <summary>
    /// Feeds one outline to the tessellator as a contour at height positionZ. Each point's vertex
    /// data is attached only when the polygon reports valid vertices, so VertexCombine and
    /// DoTesselation can read it back. The path type is not used here.
    /// </summary>
    void AddTessPolygon(Tess tess, TessPolygon tessPolygon)
    {
        var polygon = tessPolygon.polygon;

        ContourVertex[] Contour = new ContourVertex[polygon.Path.Count];

        var validVertices = true;
        if (polygon.HasValidVertices() == false)
        {
            validVertices = false;
        }

        for (int i = 0; i < polygon.Path.Count; i++)
        {
            Vector3 pathPoint = polygon.Path[i];
            Contour[i].Position = new Vec3 { X = pathPoint.x, Y = pathPoint.y, Z = positionZ };
            if (validVertices)
            {
                Contour[i].Data = polygon.vertices[i];
            }
        }
        // Original keeps the points in the given order; with the even-odd rule, direction does not
        // change what is filled.
        ContourOrientation orientation = ContourOrientation.Original;

        tess.AddContour(Contour, orientation);
    }

    public class TessPolygon
    {
        public Polygon2D polygon;
        public PathType type;
    }
}
