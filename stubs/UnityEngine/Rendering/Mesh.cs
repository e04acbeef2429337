// Stand-in for the Unity engine's Mesh, MeshFilter and CombineInstance: vertex data, bounds and real mesh combining.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];

        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])_tangents.Clone(); } set { _tangents = (Vector4[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); RecalculateBounds(); } }
        public int vertexCount { get { return _vertices.Length; } }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // One mesh from all parts, each transformed by its matrix (normals by the inverse transpose).
        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<Vector4> t = new List<Vector4>();
            List<Vector2> u = new List<Vector2>();
            List<int> tri = new List<int>();
            bool hasN = false, hasT = false, hasU = false;
            foreach (CombineInstance ci in combine)
                if (ci.mesh != null)
                {
                    hasN |= ci.mesh._normals.Length > 0;
                    hasT |= ci.mesh._tangents.Length > 0;
                    hasU |= ci.mesh._uv.Length > 0;
                }
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 mat = ci.transform, nMat = mat.inverse.transpose;
                int offset = v.Count;
                for (int i = 0; i < m._vertices.Length; i++)
                {
                    v.Add(mat.MultiplyPoint3x4(m._vertices[i]));
                    if (hasN) n.Add(i < m._normals.Length ? nMat.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (hasT)
                    {
                        Vector4 tg = i < m._tangents.Length ? m._tangents[i] : Vector4.zero;
                        Vector3 d = mat.MultiplyVector(tg).normalized;
                        t.Add(new Vector4(d.x, d.y, d.z, tg.w));
                    }
                    if (hasU) u.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
                }
                foreach (int index in m._triangles) tri.Add(index + offset);
            }
            _vertices = v.ToArray(); _normals = n.ToArray(); _tangents = t.ToArray(); _uv = u.ToArray(); _triangles = tri.ToArray();
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
        /// <summary>
        /// Here mesh and sharedMesh are one and the same object. In Unity, the first read of mesh
        /// gives the filter its own copy of a shared mesh, so edits made through it do not reach
        /// other filters using that mesh.
        /// </summary>
        public Mesh mesh { get { return _mesh; } set { _mesh = value; } }
    }
}
