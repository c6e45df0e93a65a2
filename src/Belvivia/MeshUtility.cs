/*
 * Builds and edits CPU-side triangle meshes and turns them into Unity Mesh objects, renderers and
 * colliders. A MeshStuff gathers parallel per-vertex lists and a flat triangle index list, grows
 * by appending other geometry with shifted indices, and is written out either whole through
 * CopyToMesh or split by vertex index into 65000-wide ranges by Prebake and Bake. Weld merges
 * close vertices into a second MeshStuff. ClipMesh cuts each triangle against a rectangle on a 2D
 * projection and fan-triangulates what remains. BakeToSingleMesh merges several MeshStuffs as
 * submeshes of one Mesh, and the Spawn methods attach renderers, LOD selectors or colliders to
 * pooled GameObjects under a parent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Belvivia {
    /// <summary>
    /// Holds the nested MeshStuff builder plus static helpers that merge builders, clip triangles
    /// against a rectangle and set up pooled renderer and collider objects.
    /// </summary>
    public class MeshUtility {
        /// <summary>
        /// Vertices, Normals, UVs and Colors are read as parallel lists: entry k of each belongs to
        /// vertex k. Normals and Colors may be empty, and several methods check counts before using
        /// them. Indices holds three entries per triangle, each a position in Vertices. The
        /// properties hand out the live lists, so callers can edit them directly; after such edits
        /// ClearBake must run before baking again.
        /// </summary>
        public class MeshStuff {
            /// <summary>
            /// Set to true at the end of Prebake and reset by ClearBake. Bake only reruns Prebake
            /// while this is false, so edits made after a prebake reach the baked meshes only after
            /// ClearBake or Clear.
            /// </summary>
            bool _preBaked = false;

            List<Vector3> _vertices = new List<Vector3>();
            List<Vector3> _normals = new List<Vector3>();
            List<Vector2> _uvs = new List<Vector2>();
            List<Color32> _colors = new List<Color32>();
            List<int> _indices = new List<int>();

            /// <summary>
            /// One pooled list per chunk: entry i of each bake pool's Active list belongs to chunk
            /// i. Take appends a list to Active, and Clear empties Active.
            /// </summary>
            ListPool<int> _bakeIndicesPool = new ListPool<int>();
            ListPool<Vector3> _bakeVertices = new ListPool<Vector3>();
            ListPool<Vector3> _bakeNormals = new ListPool<Vector3>();
            ListPool<Vector2> _bakeUVs = new ListPool<Vector2>();
            ListPool<Color32> _bakeColors = new ListPool<Color32>();

            /// <summary>
            /// Maps a source vertex index to its welded index during Weld. It lives on the instance
            /// so that repeated welds reuse one dictionary.
            /// </summary>
            Dictionary<int, int> _weldHelperLookup = new Dictionary<int, int>();

            public MeshStuff() { }

            /// <summary>
            /// Copies element by element, so later changes to the caller's arrays do not reach this
            /// instance. Normals and colors start empty.
            /// </summary>
            public MeshStuff(Vector3[] vertices, Vector2[] uvs, int[] indices) {
                for (int i = 0; i < vertices.Length; ++i) {
                    _vertices.Add(vertices[i]);
                }
                for (int i = 0; i < uvs.Length; ++i) {
                    _uvs.Add(uvs[i]);
                }
                for (int i = 0; i < indices.Length; ++i) {
                    _indices.Add(indices[i]);
                }
            }

            /// <summary>
            /// Same element-wise copy as the array constructor, taking lists instead; normals and
            /// colors start empty.
            /// </summary>
            public MeshStuff(List<Vector3> vertices, List<Vector2> uvs, List<int> indices) {
                for (int i = 0; i < vertices.Count; ++i) {
                    _vertices.Add(vertices[i]);
                }
                for (int i = 0; i < uvs.Count; ++i) {
                    _uvs.Add(uvs[i]);
                }
                for (int i = 0; i < indices.Count; ++i) {
                    _indices.Add(indices[i]);
                }
            }

            /// <summary>
            /// Unity's Mesh accessors return a new array on each access, so each one is read once
            /// into a local. Colors are converted from Color to Color32 as they are added. Normals
            /// are not read, and only the indices of the given submesh are taken.
            /// </summary>
            public MeshStuff(Mesh mesh, int subMesh) {
                Debug.LogWarning("Initialising MeshStuff with an existing Mesh is expensive. If possible, use a scratch MeshStuff instead.");

                var vertices = mesh.vertices;
                var uvs = mesh.uv;
                var colors = mesh.colors;
                var indices = mesh.GetIndices(subMesh);

                for (int i = 0; i < vertices.Length; ++i) {
                    _vertices.Add(vertices[i]);
                }
                for (int i = 0; i < uvs.Length; ++i) {
                    _uvs.Add(uvs[i]);
                }
                for (int i = 0; i < colors.Length; ++i) {
                    _colors.Add(colors[i]);
                }
                for (int i = 0; i < indices.Length; ++i) {
                    _indices.Add(indices[i]);
                }
            }

            /// <summary>
            /// Each property returns the live backing list, not a copy.
            /// </summary>
            public List<Vector3> Vertices { get { return _vertices; } }
            public List<Vector3> Normals { get { return _normals; } }
            public List<Vector2> UVs { get { return _uvs; } }
            public List<Color32> Colors { get { return _colors; } }
            public List<int> Indices { get { return _indices; } }
            /// <summary>
            /// The number of chunks made by the last Prebake. It is zero before any prebake and
            /// after ClearBake.
            /// </summary>
            public int BakedMeshCount { get { return _bakeIndicesPool.Active.Count; } }

            /// <summary>
            /// Empties all geometry and also drops the bake, so the next Bake prebakes from
            /// scratch.
            /// </summary>
            public void Clear() {
                _vertices.Clear();
                _normals.Clear();
                _uvs.Clear();
                _colors.Clear();
                _indices.Clear();

                ClearBake();
            }

            /// <summary>
            /// Resets _preBaked so that the next Bake call runs Prebake again on the current
            /// geometry.
            /// </summary>
            public void ClearBake() {
                _preBaked = false;
                _bakeVertices.Clear();
                _bakeUVs.Clear();
                _bakeColors.Clear();
                _bakeIndicesPool.Clear();
            }

            /// <summary>
            /// Rotates each vertex about the origin, then translates it, in place. Normals are left
            /// as they are.
            /// </summary>
            public void Transform(Vector3 offset, Quaternion rot) {
                for (int i = 0; i < Vertices.Count; ++i) {
                    // This should definitely be done on the GPU...
                    var v = Vertices[i];
                    v = rot * v;
                    v = v + offset;
                    _vertices[i] = v;
                }
            }

            /// <summary>
            /// Appended indices are shifted by this builder's vertex count taken beforehand. For
            /// example, with 10 existing vertices, other's index 2 becomes 12. Each channel is
            /// appended on its own, so both builders must carry the same set of per-vertex channels
            /// or the lists stop lining up.
            /// </summary>
            public void Append(MeshStuff other) {
                int baseIndex = _vertices.Count;
                for (int i = 0; i < other.Vertices.Count; ++i) {
                    var v = other.Vertices[i];
                    _vertices.Add(v);
                }
                for (int i = 0; i < other.Normals.Count; ++i) {
                    _normals.Add(other.Normals[i]);
                }
                for (int i = 0; i < other.UVs.Count; ++i) {
                    _uvs.Add(other.UVs[i]);
                }
                for (int i = 0; i < other.Colors.Count; ++i) {
                    _colors.Add(other.Colors[i]);
                }
                for (int i = 0; i < other.Indices.Count; ++i) {
                    _indices.Add(baseIndex + other.Indices[i]);
                }
            }

            /// <summary>
            /// MultiplyPoint3x4 applies the matrix's translation to positions. MultiplyVector
            /// leaves translation out for normals and does not renormalize them.
            /// </summary>
            public void Append(MeshStuff other, Matrix4x4 matrix) {
                int baseIndex = _vertices.Count;
                for (int i = 0; i < other.Vertices.Count; ++i) {
                    var v = other.Vertices[i];
                    v = matrix.MultiplyPoint3x4(v);
                    _vertices.Add(v);
                }
                for (int i = 0; i < other.Normals.Count; ++i) {
                    var n = other.Normals[i];
                    n = matrix.MultiplyVector(n);
                    _normals.Add(n);
                }
                for (int i = 0; i < other.UVs.Count; ++i) {
                    _uvs.Add(other.UVs[i]);
                }
                for (int i = 0; i < other.Colors.Count; ++i) {
                    _colors.Add(other.Colors[i]);
                }
                for (int i = 0; i < other.Indices.Count; ++i) {
                    _indices.Add(baseIndex + other.Indices[i]);
                }
            }

            /// <summary>
            /// Normals are turned by the rotation alone, so scale does not affect them. A negative
            /// component on any axis sets flip.
            /// </summary>
            public void Append(MeshStuff other, Vector3 position, Quaternion rotation, Vector3 scale) {
                int baseIndex = _vertices.Count;
                var matrix = Matrix4x4.TRS(position, rotation, scale);

                bool flip = false;
                flip |= scale.x < 0f;
                flip |= scale.y < 0f;
                flip |= scale.z < 0f;

                for (int i = 0; i < other.Vertices.Count; ++i) {
                    var v = other.Vertices[i];
                    v = matrix.MultiplyPoint3x4(v);
                    _vertices.Add(v);
                }
                for (int i = 0; i < other.Normals.Count; ++i) {
                    var n = other.Normals[i];
                    n = rotation * n;
                    _normals.Add(n);
                }
                for (int i = 0; i < other.UVs.Count; ++i) {
                    _uvs.Add(other.UVs[i]);
                }
                for (int i = 0; i < other.Colors.Count; ++i) {
                    _colors.Add(other.Colors[i]);
                }
                // Reversing the whole index list reverses the order within every triangle. For
                // example, [0,1,2,3,4,5] becomes [5,4,3,2,1,0], that is triangles (5,4,3) and
                // (2,1,0), and each one's winding is swapped.
                if (flip) {
                    for (int i = other.Indices.Count - 1; i >= 0; --i) {
                        _indices.Add(baseIndex + other.Indices[i]);
                    }
                } else {
                    for (int i = 0; i < other.Indices.Count; ++i) {
                        _indices.Add(baseIndex + other.Indices[i]);
                    }
                }
            }

            /// <summary>
            /// Takes the triangles of srcSubMesh only, but appends the normals of the whole mesh
            /// after the other channels.
            /// </summary>
            public void Append(Mesh mesh, int srcSubMesh = 0) {
                this.Append(mesh.vertices, mesh.uv, mesh.colors, mesh.GetTriangles(srcSubMesh));

                var normals = mesh.normals;
                for (int i = 0; i < normals.Length; ++i) {
                    this._normals.Add(normals[i]);
                }
            }

            /// <summary>
            /// A null uvs or colors list is skipped. Vertices and indices must be non-null.
            /// </summary>
            public void Append(List<Vector3> vertices, List<Vector2> uvs, List<Color32> colors, List<int> indices) {
                int baseIndex = _vertices.Count;

                for (int i = 0; i < vertices.Count; ++i) {
                    _vertices.Add(vertices[i]);
                }
                if (uvs != null) {
                    for (int i = 0; i < uvs.Count; ++i) {
                        _uvs.Add(uvs[i]);
                    }
                }
                if (colors != null) {
                    for (int i = 0; i < colors.Count; ++i) {
                        _colors.Add(colors[i]);
                    }
                }
                for (int i = 0; i < indices.Count; ++i) {
                    _indices.Add(baseIndex + indices[i]);
                }
            }

            /// <summary>
            /// Array form used by the Mesh overload. Here uvs must be non-null, and each Color is
            /// converted to Color32 as it is added.
            /// </summary>
            public void Append(Vector3[] vertices, Vector2[] uvs, Color[] colors, int[] indices) {
                int baseIndex = _vertices.Count;

                for (int i = 0; i < vertices.Length; ++i) {
                    _vertices.Add(vertices[i]);
                }
                for (int i = 0; i < uvs.Length; ++i) {
                    _uvs.Add(uvs[i]);
                }
                if (colors != null) {
                    for (int i = 0; i < colors.Length; ++i) {
                        _colors.Add(colors[i]);
                    }
                }
                for (int i = 0; i < indices.Length; ++i) {
                    _indices.Add(baseIndex + indices[i]);
                }
            }

            /// <summary>
            /// Colors are written only when there is exactly one per vertex. Normals are not
            /// written. The mesh is reset to a single submesh that receives every index.
            /// </summary>
            public void CopyToMesh(Mesh mesh) {
                mesh.SetVertices(_vertices);
                mesh.SetUVs(0, _uvs);
                if (_colors.Count == _vertices.Count) {
                    mesh.SetColors(_colors);
                }
                mesh.subMeshCount = 1;
                mesh.SetTriangles(_indices, 0);
            }

            /// <summary>
            /// Splits the geometry by vertex index into chunks of 65000 vertices. Each face goes to
            /// one chunk, and each chunk gets its own compacted copy of the vertex range its faces
            /// use, with indices rewritten to be local to that copy.
            /// </summary>
            public void Prebake() {
                _bakeIndicesPool.Clear();
                _bakeVertices.Clear();
                _bakeNormals.Clear();
                _bakeUVs.Clear();
                _bakeColors.Clear();

                // 65000 stays below the 65535 limit of 16-bit mesh indices.
                const int MAX_VERTEX_COUNT = 65000;

                // Find how many vertex chunks we have
                int chunks = Mathf.CeilToInt((float)_vertices.Count / MAX_VERTEX_COUNT);
                for (int i = 0; i < chunks; ++i) {
                    _bakeIndicesPool.Take();
                }

                // Reads three indices per step, so the index count must be a multiple of three.
                for (int i = 0; i < _indices.Count; i += 3) {
                    // Find which vertex chunk this face should belong to
                    int index0 = _indices[i];
                    int index1 = _indices[i + 1];
                    int index2 = _indices[i + 2];

                    int chunk0 = Mathf.FloorToInt((float)index0 / (float)MAX_VERTEX_COUNT);
                    int chunk1 = Mathf.FloorToInt((float)index1 / (float)MAX_VERTEX_COUNT);
                    int chunk2 = Mathf.FloorToInt((float)index2 / (float)MAX_VERTEX_COUNT);

                    // A face goes to the lowest chunk any of its corners falls in. For example,
                    // indices 64999, 65000 and 65001 give chunks 0, 1 and 1, so the face goes to
                    // chunk 0.
                    int chunk = Mathf.Min(chunk0, chunk1, chunk2);

                    _bakeIndicesPool.Active[chunk].Add(index0);
                    _bakeIndicesPool.Active[chunk].Add(index1);
                    _bakeIndicesPool.Active[chunk].Add(index2);
                }

                // Finds the lowest and highest original index the chunk's faces use. That range is
                // copied out as the chunk's vertex block.
                for (int i = 0; i < _bakeIndicesPool.Active.Count; ++i) {
                    int minIx = int.MaxValue;
                    int maxIx = int.MinValue;

                    var chunkIndices = _bakeIndicesPool.Active[i];
                    for (int j = 0; j < chunkIndices.Count; ++j) {
                        minIx = Mathf.Min(minIx, chunkIndices[j]);
                        maxIx = Mathf.Max(maxIx, chunkIndices[j]);
                    }

                    // For example, a chunk whose faces use indices 65000 to 65010 gets 11 vertex
                    // slots.
                    int subMeshVertCount = maxIx - minIx + 1;

                    var verts = _bakeVertices.Take();
                    var normals = _bakeNormals.Take();
                    var uvs = _bakeUVs.Take();
                    var colors = _bakeColors.Take();

                    // Pre-fills every slot with defaults so the copy below can assign by index. A
                    // channel with no source data stays empty, and Bake then skips it.
                    for (int j = 0; j < subMeshVertCount; ++j) {
                        verts.Add(Vector3.zero);
                        if (_normals.Count > 0) {
                            normals.Add(Vector3.zero);
                        }
                        if (_uvs.Count > 0) {
                            uvs.Add(Vector2.zero);
                        }
                        if (_colors.Count > 0) {
                            colors.Add(Color.white);
                        }
                    }

                    // Copies each referenced vertex to its local slot and rewrites the chunk's
                    // index in place. For example, with minIx 65000, original index 65003 becomes
                    // local index 3.
                    for (int j = 0; j < chunkIndices.Count; ++j) {
                        int baseIx = chunkIndices[j];
                        int newIx = baseIx - minIx;
                        verts[newIx] = _vertices[baseIx];
                        // Each channel is copied only where the source list reaches baseIx, so a
                        // shorter channel leaves its default values in place.
                        if (baseIx < _normals.Count) {
                            normals[newIx] = _normals[baseIx];
                        }
                        if (baseIx < _uvs.Count) {
                            uvs[newIx] = _uvs[baseIx];
                        }
                        if (baseIx < _colors.Count) {
                            colors[newIx] = _colors[baseIx];
                        }
                        chunkIndices[j] = newIx;
                    }
                }

                _preBaked = true;
            }

            /// <summary>
            /// Takes one pooled mesh per chunk, in chunk order, and fills it from the bake lists. A
            /// chunk's own normals take priority, and RecalculateNormals runs only when it has none
            /// and recalculateNormals is set. These meshes are not cleared before being filled.
            /// </summary>
            public void Bake(MeshPool meshPool, bool recalculateNormals) {
                if (!_preBaked) {
                    Prebake();
                }

                for (int i = 0; i < _bakeIndicesPool.Active.Count; ++i) {
                    var mesh = meshPool.Take();
                    mesh.SetVertices(_bakeVertices.Active[i]);
                    if (_bakeUVs.Active[i].Count > 0) {
                        mesh.SetUVs(0, _bakeUVs.Active[i]);
                    }
                    if (_bakeColors.Active[i].Count > 0) {
                        mesh.SetColors(_bakeColors.Active[i]);
                    }
                    // Vertices are set before triangles so that the triangle indices refer to
                    // vertices the mesh already holds.
                    mesh.SetTriangles(_bakeIndicesPool.Active[i], 0);

                    if (_bakeNormals.Active[i].Count > 0) {
                        mesh.SetNormals(_bakeNormals.Active[i]);
                    } else if (recalculateNormals) {
                        mesh.RecalculateNormals();
                    }

                    // Recomputes bounds after the vertices are set, so culling uses the chunk's
                    // positions.
                    mesh.RecalculateBounds();
                }
            }

            /// <summary>
            /// Bakes only chunk meshIx, which must be below BakedMeshCount. Unlike the all-chunks
            /// overload, this one clears the pooled mesh first, so data left from the mesh's
            /// earlier use is dropped.
            /// </summary>
            public void Bake(MeshPool meshPool, int meshIx, bool recalculateNormals) {
                if (!_preBaked) {
                    Prebake();
                }

                int i = meshIx;
                var mesh = meshPool.Take();
                mesh.Clear();
                mesh.SetVertices(_bakeVertices.Active[i]);
                if (_bakeUVs.Active[i].Count > 0) {
                    mesh.SetUVs(0, _bakeUVs.Active[i]);
                }
                if (_bakeColors.Active[i].Count > 0) {
                    mesh.SetColors(_bakeColors.Active[i]);
                }
                mesh.SetTriangles(_bakeIndicesPool.Active[i], 0);

                if (_bakeNormals.Active[i].Count > 0) {
                    mesh.SetNormals(_bakeNormals.Active[i]);
                } else if (recalculateNormals) {
                    mesh.RecalculateNormals();
                }

                mesh.RecalculateBounds();
            }

            /// <summary>
            /// Writes a welded copy into dstMesh. Vertices whose squared distance is below
            /// threshold, whose colors are equal and whose UVs differ by less than 0.01 share one
            /// output vertex. Candidates are found through a grid of bucketStep-sized cells.
            /// Normals are not produced.
            /// </summary>
            public void Weld(MeshStuff dstMesh, float threshold, float bucketStep) {
                var srcVertices = this.Vertices;
                var dstVertices = dstMesh.Vertices;
                var srcColors = this.Colors;
                var dstColors = dstMesh.Colors;
                var srcUVs = this.UVs;
                var dstUVs = dstMesh.UVs;
                // dstMesh must be a different instance, because its lists are cleared before this
                // instance's lists are read. Colors and UVs need one entry per vertex, since both
                // are indexed by vertex.
                _weldHelperLookup.Clear();
                dstVertices.Clear();
                dstColors.Clear();
                dstUVs.Clear();

                int index = 0;

                // Find out mesh boundaries
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < srcVertices.Count; ++i) {
                    if (srcVertices[i].x < min.x) {
                        min.x = srcVertices[i].x;
                    }
                    if (srcVertices[i].y < min.y) {
                        min.y = srcVertices[i].y;
                    }
                    if (srcVertices[i].z < min.z) {
                        min.z = srcVertices[i].z;
                    }
                    if (srcVertices[i].x > max.x) {
                        max.x = srcVertices[i].x;
                    }
                    if (srcVertices[i].y > max.y) {
                        max.y = srcVertices[i].y;
                    }
                    if (srcVertices[i].z > max.z) {
                        max.z = srcVertices[i].z;
                    }
                }

                // Define buckets
                var xBuckets = Mathf.FloorToInt((max.x - min.x) / bucketStep) + 1;
                var yBuckets = Mathf.FloorToInt((max.y - min.y) / bucketStep) + 1;
                var zBuckets = Mathf.FloorToInt((max.z - min.z) / bucketStep) + 1;
                var buckets = new List<int>[xBuckets, yBuckets, zBuckets];

                // Put verts in each bucket
                for (int i = 0; i < srcVertices.Count; ++i) {
                    // A vertex's cell is its offset from the box minimum divided by bucketStep and
                    // floored. A bucket's list is created when its first vertex arrives.
                    int x = Mathf.FloorToInt((srcVertices[i].x - min.x) / bucketStep);
                    int y = Mathf.FloorToInt((srcVertices[i].y - min.y) / bucketStep);
                    int z = Mathf.FloorToInt((srcVertices[i].z - min.z) / bucketStep);

                    if (buckets[x, y, z] == null) {
                        buckets[x, y, z] = new List<int>();
                    }

                    bool found = false;

                    // Check for nearby welding candidates
                    for (int j = 0; j < buckets[x, y, z].Count; ++j) {
                        var other = dstVertices[buckets[x, y, z][j]] - srcVertices[i];
                        // The threshold is compared with the squared distance. For example, a
                        // threshold of 0.0001 merges vertices closer than 0.01.
                        if (other.sqrMagnitude < threshold) {
                            int existingIndex = buckets[x, y, z][j];

                            // Makes sure vertex has similar UVs to candidates
                            if (srcColors[i].Equals(dstColors[existingIndex])) {
                                if ((srcUVs[i] - dstUVs[existingIndex]).magnitude < 0.01f) {
                                    _weldHelperLookup[i] = buckets[x, y, z][j];

                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                    // With no match, the vertex is kept. It gets the next output index, that index
                    // is filed in its cell for later candidates, and the lookup maps the source
                    // index to it.
                    if (!found) {
                        // Kept vertices are packed from index 0 upward.
                        dstVertices.Add(srcVertices[i]);
                        dstColors.Add(srcColors[i]);
                        dstUVs.Add(srcUVs[i]);
                        buckets[x, y, z].Add(index);

                        _weldHelperLookup[i] = index;

                        ++index;
                    }
                }

                // Every source index is replaced by its welded index, so triangles keep their
                // corner order.
                var indices = this.Indices;
                var dstIndices = dstMesh.Indices;
                dstIndices.Clear();
                for (int i = 0; i < indices.Count; ++i) {
                    dstIndices.Add(_weldHelperLookup[indices[i]]);
                }
            }
        }

        // Used by our Bake(...) functions to avoid allocation
        [ThreadStatic] static List<Vector3> _bakeSingleMeshVertices = new List<Vector3>();
        [ThreadStatic] static List<Vector2> _bakeSingleMeshUVs = new List<Vector2>();
        [ThreadStatic] static List<Color32> _bakeSingleMeshColors = new List<Color32>();
        [ThreadStatic] static ListPool<int> _bakeSingleMeshIndices = new ListPool<int>();

        /// <summary>
        /// Each MeshStuff becomes submesh i of the target mesh. Their vertices, UVs and colors are
        /// concatenated, and their indices are offset by the vertex count before each one. For
        /// example, a first builder with 4 vertices shifts the second builder's index 0 to 4.
        /// Normals and bounds are recalculated at the end.
        /// </summary>
        public static void BakeToSingleMesh(Mesh mesh, params MeshStuff[] meshStuffs) {
            _bakeSingleMeshVertices.Clear();
            _bakeSingleMeshUVs.Clear();
            _bakeSingleMeshColors.Clear();
            _bakeSingleMeshIndices.Clear();

            for (int i = 0; i < meshStuffs.Length; ++i) {
                var meshStuff = meshStuffs[i];

                // Figure out vertex/index offset when appending new vertex and index list
                int baseIndex = _bakeSingleMeshVertices.Count;
                for (int j = 0; j < meshStuff.Vertices.Count; ++j) {
                    _bakeSingleMeshVertices.Add(meshStuff.Vertices[j]);
                }
                for (int j = 0; j < meshStuff.UVs.Count; ++j) {
                    _bakeSingleMeshUVs.Add(meshStuff.UVs[j]);
                }
                for (int j = 0; j < meshStuff.Colors.Count; ++j) {
                    _bakeSingleMeshColors.Add(meshStuff.Colors[j]);
                }

                var submesh = _bakeSingleMeshIndices.Take();
                for (int j = 0; j < meshStuff.Indices.Count; ++j) {
                    submesh.Add(baseIndex + meshStuff.Indices[j]);
                }
            }

            // The submesh count is set before SetTriangles so that every submesh slot exists when
            // it is filled.
            mesh.subMeshCount = _bakeSingleMeshIndices.Active.Count;
            mesh.SetVertices(_bakeSingleMeshVertices);
            mesh.SetUVs(0, _bakeSingleMeshUVs);
            mesh.SetColors(_bakeSingleMeshColors);
            for (int i = 0; i < _bakeSingleMeshIndices.Active.Count; ++i) {
                mesh.SetTriangles(_bakeSingleMeshIndices.Active[i], i);
            }

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Rebuilds clippedMeshStuff as meshStuff with every triangle cut to the rectangle bounds.
        /// Each triangle's clipped polygon is appended as a fan, and vertices created along the way
        /// are added after the copied originals.
        /// </summary>
        public static void ClipMesh(
            MeshStuff clippedMeshStuff,
            MeshStuff meshStuff,
            Rect bounds) {

            clippedMeshStuff.Clear();
            // The copy keeps every original vertex at its old index, so the source triangles'
            // indices stay valid in the clipped builder. The copied indices are then dropped, so
            // only the clipped triangles remain.
            clippedMeshStuff.Append(meshStuff);
            clippedMeshStuff.Indices.Clear();

            // The rectangle's corners are listed in order around its edge. SimpleClipVertices
            // walks them as the edges corner i to corner i+1.
            var meshStuffBounds = new List<Vector2>();
            meshStuffBounds.Add(new Vector2(bounds.xMin, bounds.yMin));
            meshStuffBounds.Add(new Vector2(bounds.xMax, bounds.yMin));
            meshStuffBounds.Add(new Vector2(bounds.xMax, bounds.yMax));
            meshStuffBounds.Add(new Vector2(bounds.xMin, bounds.yMax));

            var polyIndices = new List<int>(3);

            // Reads the source indices three at a time, one triangle per step.
            for (int i = 0; i < meshStuff.Indices.Count; i += 3) {
                polyIndices.Clear();
                for (int j = 0; j < 3; ++j) {
                    int ix = meshStuff.Indices[i + j];
                    polyIndices.Add(ix);
                }

                var remainingIndices = SimpleClipVertices(clippedMeshStuff, meshStuffBounds, polyIndices);
                SimpleTessellate(clippedMeshStuff, remainingIndices);
            }
        }

        /// <summary>
        /// Cross product of p1 - p3 and p2 - p3. Its sign tells which side of the line through p2
        /// and p3 the point p1 lies on.
        /// </summary>
        static float sign(Vector2 p1, Vector2 p2, Vector2 p3) {
            return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
        }

        /// <summary>
        /// A point counts as inside when it is on the same side of all three edges, which holds for
        /// either winding. A zero result counts as not negative.
        /// </summary>
        static bool PointInTriangle(Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3) {
            bool b1 = sign(pt, v1, v2) < 0f;
            bool b2 = sign(pt, v2, v3) < 0f;
            bool b3 = sign(pt, v3, v1) < 0f;

            return ((b1 == b2) && (b2 == b3));
        }

        /// <summary>
        /// The new vertex takes its height from the triangle's first corner. Its UV blends the
        /// three corner UVs by the point's weights, so vertices and uvs must hold exactly three
        /// entries.
        /// </summary>
        static void AddNewVertex(MeshStuff meshStuff, Vector3 v1, List<Vector3> vertices, List<Vector2> uvs) {
            v1.y = vertices[0].y;

            var weights = new List<float>();
            GenerateVertexWeights(ref weights, v1, vertices);

            meshStuff.Vertices.Add(v1);
            meshStuff.UVs.Add(uvs[0] * weights[0] + uvs[1] * weights[1] + uvs[2] * weights[2]);
        }

        /// <summary>
        /// Adds a color only when Colors is exactly one entry shorter than Vertices, meaning colors
        /// track the vertices and the vertex just added has none. The color blends the triangle's
        /// corner colors by that vertex's weights.
        /// </summary>
        static void AddBlendedColor(MeshStuff meshStuff, List<Vector3> vertices, List<int> polyIndices) {
            var colors = meshStuff.Colors;
            if (colors.Count != meshStuff.Vertices.Count - 1) {
                return;
            }
            var weights = new List<float>();
            GenerateVertexWeights(ref weights, meshStuff.Vertices[colors.Count], vertices);
            // Each Color32 is cast to Color for float weighting and converted back to Color32 when
            // added.
            Color c = (Color)colors[polyIndices[0]] * weights[0] + (Color)colors[polyIndices[1]] * weights[1] + (Color)colors[polyIndices[2]] * weights[2];
            colors.Add(c);
        }

        /// <summary>
        /// Weight i comes from the triangle formed by point and the other two corners, found with
        /// indices taken modulo 3, so vertices must hold three corners. The weights are then
        /// divided by their sum so that they add up to 1. The list passed in is cleared and
        /// refilled.
        /// </summary>
        public static void GenerateVertexWeights(ref List<float> weights, Vector3 point, List<Vector3> vertices) {
            weights.Clear();
            float sum = 0;
            for (int i = 0; i < vertices.Count; ++i) {
                Vector3 point2 = vertices[(i + 1) % 3];
                Vector3 point3 = vertices[(i + 2) % 3];

                var area = Handy.AreaOfTriangle(point, point2, point3);
                weights.Add(area);
                sum += area;
            }

            for (int i = 0; i < vertices.Count; ++i) {
                weights[i] = weights[i] / sum;
            }
        }

        /// <summary>
        /// Returns the indices of the triangle's clipped polygon, in the order they are met walking
        /// its edges. New vertices are appended to meshStuff as the walk finds them. The quick test
        /// for kept corners uses the axis-aligned box of bounds.
        /// </summary>
        public static List<int> SimpleClipVertices(MeshStuff meshStuff, List<Vector2> bounds, List<int> polyIndices) {
            var remainingVertices = new List<int>();

            // Make bounding box for quick check
            float minBoundsX = float.MaxValue;
            float minBoundsY = float.MaxValue;
            float maxBoundsX = float.MinValue;
            float maxBoundsY = float.MinValue;
            for (int i = 0; i < bounds.Count; ++i) {
                if (bounds[i].x < minBoundsX) {
                    minBoundsX = bounds[i].x;
                }
                if (bounds[i].y < minBoundsY) {
                    minBoundsY = bounds[i].y;
                }
                if (bounds[i].x > maxBoundsX) {
                    maxBoundsX = bounds[i].x;
                }
                if (bounds[i].y > maxBoundsY) {
                    maxBoundsY = bounds[i].y;
                }
            }

            // Holds (rectangle edge, ratio along the current triangle edge) for each crossing
            // found on that edge.
            var t = new List<KeyValuePair<int, float>>();
            var vertices = new List<Vector3>(polyIndices.Count);
            var uvs = new List<Vector2>(polyIndices.Count);
            for (int i = 0; i < polyIndices.Count; ++i) {
                int ix = polyIndices[i];

                vertices.Add(meshStuff.Vertices[ix]);
                uvs.Add(meshStuff.UVs[ix]);
            }

            // Walks triangle edges in index order, from corner vertFrom to the next corner,
            // wrapping back to 0 after the last.
            for (int vertFrom = 0; vertFrom < polyIndices.Count; ++vertFrom) {
                int ixFrom = polyIndices[vertFrom];
                int ixTo = polyIndices[(vertFrom + 1) % polyIndices.Count];

                var v0 = meshStuff.Vertices[ixFrom];
                var v1 = meshStuff.Vertices[ixTo];
                var v00 = Handy.Vector3DToVector2D(v0);
                var v11 = Handy.Vector3DToVector2D(v1);
                var uv0 = meshStuff.UVs[ixFrom];
                var uv11 = meshStuff.UVs[ixTo];

                // Check if first vertex is in bounds.
                if (v00.x >= minBoundsX && v00.x <= maxBoundsX
                    && v00.y >= minBoundsY && v00.y <= maxBoundsY) {
                    remainingVertices.Add(ixFrom);
                }

                t.Clear();
                for (int i = 0; i < bounds.Count; ++i) {
                    Vector2 b1 = bounds[i];
                    Vector2 b2 = bounds[(i + 1) % bounds.Count];

                    // Check if segment intersect with view bounds
                    float lerpRatio;
                    Vector2 intersectPoint;
                    if (PathUtility.LineSegementsIntersect(v00, v11, b1, b2, out intersectPoint, out lerpRatio)) {
                        t.Add(new KeyValuePair<int, float>(i, lerpRatio));

                        // Check if intersection point was at triangle corner
                        if (PointInTriangle(b2, Handy.Vector3DToVector2D(vertices[0]), Handy.Vector3DToVector2D(vertices[1]), Handy.Vector3DToVector2D(vertices[2]))) {
                            var v = Handy.Vector2DToVector3D(b2, 0f);
                            AddNewVertex(meshStuff, v, vertices, uvs);
                            AddBlendedColor(meshStuff, vertices, polyIndices);

                            remainingVertices.Add(meshStuff.Vertices.Count - 1);
                        }
                    }
                }

                // Sorting by ratio appends the crossings in the order they are met going from v0
                // to v1. For example, ratios 0.7 and 0.2 are added as 0.2 then 0.7.
                t.Sort((x, y) => x.Value.CompareTo(y.Value));

                // Add triangle edge clipping
                for (int i = 0; i < t.Count; ++i) {
                    float lerpRatio = t[i].Value;
                    // The ratio is used as the fraction along v0 to v1 for both position and UV.
                    meshStuff.Vertices.Add(Vector3.Lerp(v0, v1, lerpRatio));
                    meshStuff.UVs.Add(Vector2.Lerp(uv0, uv11, lerpRatio));
                    // The color is lerped from the edge's endpoint colors only when colors track
                    // the vertices, following the same count rule as AddBlendedColor.
                    if (meshStuff.Colors.Count == meshStuff.Vertices.Count - 1) {
                        meshStuff.Colors.Add(Color32.Lerp(meshStuff.Colors[ixFrom], meshStuff.Colors[ixTo], lerpRatio));
                    }

                    remainingVertices.Add(meshStuff.Vertices.Count - 1);
                }

                // Check if line have intersection at clipping corners.
                for (int i = 0; i < bounds.Count; ++i) {
                    Vector2 b1 = bounds[i];
                    Vector2 b2 = bounds[(i + 1) % bounds.Count];

                    // Check if segment intersect with view bounds
                    float lerpRatio;
                    Vector2 intersectPoint;
                    if (PathUtility.LineSegementsIntersect(v00, v11, b1, b2, out intersectPoint, out lerpRatio)
                        && PointInTriangle(b1, Handy.Vector3DToVector2D(vertices[0]), Handy.Vector3DToVector2D(vertices[1]), Handy.Vector3DToVector2D(vertices[2]))) {
                        var v = Handy.Vector2DToVector3D(b1, 0f);
                        AddNewVertex(meshStuff, v, vertices, uvs);
                        AddBlendedColor(meshStuff, vertices, polyIndices);

                        remainingVertices.Add(meshStuff.Vertices.Count - 1);
                    }
                }
            }

            // No corner inside and no crossing: the rectangle may lie wholly inside the triangle.
            if (remainingVertices.Count == 0) {
                var p0 = Handy.Vector3DToVector2D(vertices[0]);
                var p1 = Handy.Vector3DToVector2D(vertices[1]);
                var p2 = Handy.Vector3DToVector2D(vertices[2]);
                // Compares the triangle's turning direction with that of the rectangle's first
                // three corners. When they differ, the corners are visited in reverse so that the
                // added polygon keeps the triangle's winding.
                bool sameWinding = (sign(p0, p1, p2) < 0f) == (sign(bounds[0], bounds[1], bounds[2]) < 0f);
                for (int i = 0; i < bounds.Count; ++i) {
                    var b = bounds[sameWinding ? i : bounds.Count - 1 - i];
                    if (PointInTriangle(b, p0, p1, p2)) {
                        AddNewVertex(meshStuff, Handy.Vector2DToVector3D(b, 0f), vertices, uvs);
                        AddBlendedColor(meshStuff, vertices, polyIndices);
                        remainingVertices.Add(meshStuff.Vertices.Count - 1);
                    }
                }
            }

            return remainingVertices;
        }

        /// <summary>
        /// Triangulates a fan around the first index. For example, [a,b,c,d,e] gives (a,b,c),
        /// (a,c,d) and (a,d,e). Fewer than three indices add nothing.
        /// </summary>
        public static void SimpleTessellate(MeshStuff meshStuff, List<int> indices) {
            // Add triangles
            var stagingIndices = meshStuff.Indices;
            for (int i = 0; i < indices.Count - 2; ++i) {
                int ix0 = indices[0];
                int ix1 = indices[i + 1];
                int ix2 = indices[i + 2];
                stagingIndices.Add(ix0);
                stagingIndices.Add(ix1);
                stagingIndices.Add(ix2);
            }
        }

        /// <summary>
        /// Places each mesh on a pooled object as one LOD level, sharing an object with earlier
        /// meshes from this call when that object's slot for the level is free. Each object gets a
        /// MeshFilter, a MeshRenderer with the material and a MeshLODSelector, adding any that are
        /// missing.
        /// </summary>
        public static void SpawnMeshRenderers(PrefabPool<Transform> gameObjectPool, List<Mesh> meshes, Material material, Transform parent, List<float> distances) {
            // Only objects taken from the pool during this call are searched for reuse, because
            // the search starts at the count of objects active before it.
            int index = gameObjectPool.Active.Count;

            for (int i = 0; i < meshes.Count; ++i) {
                // The LOD level is parsed from the mesh name after its first four characters. The
                // name must end in an integer there, or int.Parse throws.
                int lod = int.Parse(meshes[i].name.Substring(4));

                var renderGO = NextGameObjectForLOD(gameObjectPool, index, lod);
                renderGO.transform.SetParent(parent, false);

                renderGO.SetActive(true);
                renderGO.name = "Mesh Renderer";
                renderGO.transform.SetParent(parent, false);

                var meshFilter = renderGO.GetComponent<MeshFilter>();
                if (meshFilter == null) {
                    meshFilter = renderGO.AddComponent<MeshFilter>();
                }

                var meshRenderer = renderGO.GetComponent<MeshRenderer>();
                if (meshRenderer == null) {
                    meshRenderer = renderGO.AddComponent<MeshRenderer>();
                }
                meshRenderer.enabled = true;
                meshRenderer.material = material;

                var lodSelector = renderGO.GetComponent<MeshLODSelector>();
                if (lodSelector == null) {
                    lodSelector = renderGO.AddComponent<MeshLODSelector>();
                }
                lodSelector.enabled = true;
                // distances is indexed by the LOD level, so it needs an entry for every level the
                // mesh names use.
                lodSelector.SetMesh(meshes[i], lod, distances[lod]);
                lodSelector.ParentRenderer = parent.GetComponent<Renderer>();
                // Runs the selector's Update once right away rather than waiting for the next
                // frame.
                lodSelector.Update();
            }
        }

        /// <summary>
        /// Returns the first active object from startIx onward whose LOD selector has no mesh in
        /// slot lod, or takes a new object from the pool when none is free. Every object searched
        /// must already carry a MeshLODSelector.
        /// </summary>
        static GameObject NextGameObjectForLOD(PrefabPool<Transform> gameObjectPool, int startIx, int lod) {
            GameObject gameObject = null;

            for (int i = startIx; i < gameObjectPool.Active.Count; ++i) {
                var lodSelector = gameObjectPool.Active[i].GetComponent<MeshLODSelector>();
                // A slot counts as free when the selector's mesh list is too short to reach it or
                // holds null there.
                if (lodSelector.Meshes.Count <= lod || lodSelector.Meshes[lod] == null) {
                    gameObject = gameObjectPool.Active[i].gameObject;
                    break;
                }
            }

            if (gameObject == null) {
                gameObject = gameObjectPool.Take().gameObject;
            }

            return gameObject;
        }

        /// <summary>
        /// Takes a new pooled object for every mesh and gives it a MeshCollider using that mesh,
        /// adding the collider component if the object has none.
        /// </summary>
        public static void SpawnMeshColliders(PrefabPool<Transform> gameObjectPool, List<Mesh> meshes, Transform parent) {
            for (int i = 0; i < meshes.Count; ++i) {
                var collisionGO = gameObjectPool.Take().gameObject;
                collisionGO.transform.SetParent(parent, false);

                collisionGO.SetActive(true);
                collisionGO.name = "Mesh Collision";
                collisionGO.transform.SetParent(parent, false);

                var meshCollider = collisionGO.GetComponent<MeshCollider>();
                if (meshCollider == null) {
                    meshCollider = collisionGO.AddComponent<MeshCollider>();
                }
                meshCollider.enabled = true;
                meshCollider.sharedMesh = meshes[i];
            }
        }
    }
}
