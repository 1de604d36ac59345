// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Mesh and its vertex, face,
// normal, colour and topology-edge lists, with welding, unwelding, normals and bounding boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public class Mesh : GeometryBase
    {
        internal List<Point3f> v = new List<Point3f>();
        internal List<MeshFace> f = new List<MeshFace>();
        internal List<Vector3f> n = new List<Vector3f>();
        internal List<int> colors = new List<int>();
        public Mesh() { }
        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
        public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);
        /// <summary>
        /// Checks only that vertices and faces exist and that no face index reaches the vertex
        /// count, so a face holding a negative index still passes in this stub, unlike RhinoCommon,
        /// whose IsValid rejects out-of-range face indices.
        /// </summary>
        public override bool IsValid => v.Count > 0 && f.Count > 0 && f.All(x => Math.Max(Math.Max(x.A, x.B), Math.Max(x.C, x.D)) < v.Count);
        public bool IsClosed { get { var t = TopologyEdges; return f.Count > 0 && Enumerable.Range(0, t.Count).All(i => t.GetConnectedFaces(i).Length == 2); } }
        public Mesh DuplicateMesh() => (Mesh)Duplicate();
        protected override void CopyInternals()
        {
            v = new List<Point3f>(v); f = new List<MeshFace>(f); n = new List<Vector3f>(n); colors = new List<int>(colors);
        }
        public void Append(Mesh other)
        {
            if (other == null) return;
            int off = v.Count;
            bool keepN = n.Count == off && other.n.Count == other.v.Count, keepC = colors.Count == off && other.colors.Count == other.v.Count;
            v.AddRange(other.v);
            f.AddRange(other.f.Select(x => new MeshFace(x.A + off, x.B + off, x.C + off, x.D + off)));
            if (keepN) n.AddRange(other.n); else n.Clear();
            if (keepC) colors.AddRange(other.colors); else colors.Clear();
        }
        public void Append(IEnumerable<Mesh> meshes) { foreach (var m in meshes.ToList()) Append(m); }
        internal Vector3d FaceNormal(MeshFace x)
        {
            Point3d a = v[x.A], b = v[x.B], c = v[x.C], d = v[x.D];
            var nv = x.IsTriangle ? Vector3d.CrossProduct(b - a, c - a) : Vector3d.CrossProduct(c - a, d - b);
            nv.Unitize();
            return nv;
        }
        public bool Compact()
        {
            f = f.Where(x => x.IsValid() && Math.Max(Math.Max(x.A, x.B), Math.Max(x.C, x.D)) < v.Count).ToList();
            var used = new bool[v.Count];
            foreach (var x in f) for (int k = 0; k < 4; k++) used[x[k]] = true;
            var map = new int[v.Count]; int cnt = 0;
            for (int i = 0; i < v.Count; i++) map[i] = used[i] ? cnt++ : -1;
            Keep(used);
            f = f.Select(x => new MeshFace(map[x.A], map[x.B], map[x.C], map[x.D])).ToList();
            return true;
        }
        void Keep(bool[] keep)
        {
            bool hn = n.Count == v.Count, hc = colors.Count == v.Count;
            var idx = Enumerable.Range(0, v.Count).Where(i => keep[i]).ToList();
            if (hn) n = idx.Select(i => n[i]).ToList();
            if (hc) colors = idx.Select(i => colors[i]).ToList();
            v = idx.Select(i => v[i]).ToList();
        }
        /// <summary>
        /// The faceNormals argument is ignored in this stub, which keeps no face normal list,
        /// unlike RhinoCommon, where it reverses the mesh's face normals; only the vertex normal
        /// list and the face winding are changed here.
        /// </summary>
        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            if (vertexNormals) n = n.Select(x => new Vector3f(-x.X, -x.Y, -x.Z)).ToList();
            if (faceOrientation) f = f.Select(x => x.Flip()).ToList();
        }
        public bool Weld(double angleToleranceRadians)
        {
            // corners at the same location share a vertex where their faces meet within the angle
            Rebuild(angleToleranceRadians, (fi, k) => v[f[fi][k]].GetHashCode(), (a, b) => v[a] == v[b]);
            return true;
        }
        /// <summary>
        /// The modifyNormals argument is ignored in this stub, unlike RhinoCommon, where it decides
        /// whether the normals of the split vertices are changed; here Rebuild recomputes vertex
        /// normals whenever the mesh had one normal per vertex, and otherwise leaves the normal
        /// list empty.
        /// </summary>
        public void Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            // a vertex is split where the faces around it meet at more than the angle
            Rebuild(angleToleranceRadians, (fi, k) => f[fi][k], (a, b) => a == b);
        }
        void Rebuild(double angle, Func<int, int, int> key, Func<int, int, bool> same)
        {
            bool hn = n.Count == v.Count, hc = colors.Count == v.Count;
            var normals = f.Select(FaceNormal).ToList();
            double cosTol = Math.Cos(Math.Max(0, angle)) - 1e-9;
            var groups = new Dictionary<int, List<List<int[]>>>(); // key -> clusters of (face, corner)
            var nv = new List<Point3f>(); var nc = new List<int>();
            var newIdx = new Dictionary<long, int>();
            var nf = f.ToList();
            for (int fi = 0; fi < f.Count; fi++)
            {
                int corners = f[fi].IsTriangle ? 3 : 4;
                for (int k = 0; k < corners; k++)
                {
                    int vi = f[fi][k], hk = key(fi, k);
                    if (!groups.TryGetValue(hk, out var clusters)) groups[hk] = clusters = new List<List<int[]>>();
                    List<int[]> hit = null;
                    foreach (var c in clusters)
                    {
                        int rf = c[0][0], rv = f[rf][c[0][1]];
                        if (same(rv, vi) && normals[rf] * normals[fi] >= cosTol) { hit = c; break; }
                    }
                    if (hit == null)
                    {
                        hit = new List<int[]>();
                        clusters.Add(hit);
                        newIdx[((long)fi << 3) | (uint)k] = nv.Count;
                        nv.Add(v[vi]); if (hc) nc.Add(colors[vi]);
                    }
                    else newIdx[((long)fi << 3) | (uint)k] = newIdx[((long)hit[0][0] << 3) | (uint)hit[0][1]];
                    hit.Add(new[] { fi, k });
                }
            }
            for (int fi = 0; fi < f.Count; fi++)
            {
                int a = newIdx[((long)fi << 3) | 0u], b = newIdx[((long)fi << 3) | 1u], c = newIdx[((long)fi << 3) | 2u];
                nf[fi] = f[fi].IsTriangle ? new MeshFace(a, b, c) : new MeshFace(a, b, c, newIdx[((long)fi << 3) | 3u]);
            }
            v = nv; f = nf; colors = hc ? nc : new List<int>();
            n.Clear();
            if (hn) Normals.ComputeNormals();
        }
        public override bool Transform(Transform xform)
        {
            v = v.Select(p => (Point3f)(xform * (Point3d)p)).ToList();
            n = n.Select(x => { var w = xform * (Vector3d)x; w.Unitize(); return (Vector3f)w; }).ToList();
            return true;
        }
        internal override bool MorphPoints(Func<Point3d, Point3d> fn)
        {
            v = v.Select(p => (Point3f)fn(p)).ToList();
            if (n.Count > 0) Normals.ComputeNormals();
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(v.Select(p => (Point3d)p));
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        readonly Mesh m;
        internal MeshVertexList(Mesh mesh) { m = mesh; }
        public int Count => m.v.Count;
        public Point3f this[int index] { get => m.v[index]; set => m.v[index] = value; }
        public int Add(Point3f vertex) { m.v.Add(vertex); return m.v.Count - 1; }
        public int Add(Point3d vertex) => Add((Point3f)vertex);
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public void AddVertices(IEnumerable<Point3f> vertices) { foreach (var p in vertices.ToList()) Add(p); }
        public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var p in vertices.ToList()) Add(p); }
        public bool SetVertex(int index, Point3d vertex) { m.v[index] = (Point3f)vertex; return true; }
        public Point3d Point3dAt(int index) => m.v[index];
        public Point3d[] ToPoint3dArray() => m.v.Select(p => (Point3d)p).ToArray();
        public void Clear() { m.v.Clear(); m.n.Clear(); m.colors.Clear(); }
        // Vertices closer than distance to each other are moved to their common average.
        public bool Align(double distance, IEnumerable<bool> whichVertices = null)
        {
            var which = whichVertices?.ToList();
            int cnt = m.v.Count;
            var parent = Enumerable.Range(0, cnt).ToArray();
            Func<int, int> find = null;
            find = i => parent[i] == i ? i : (parent[i] = find(parent[i]));
            double cell = Math.Max(distance, 1e-9);
            var grid = new Dictionary<(long, long, long), List<int>>();
            for (int i = 0; i < cnt; i++)
            {
                if (which != null && (i >= which.Count || !which[i])) continue;
                var p = m.v[i];
                long gx = (long)Math.Floor(p.X / cell), gy = (long)Math.Floor(p.Y / cell), gz = (long)Math.Floor(p.Z / cell);
                for (long a = gx - 1; a <= gx + 1; a++)
                    for (long b = gy - 1; b <= gy + 1; b++)
                        for (long c = gz - 1; c <= gz + 1; c++)
                            if (grid.TryGetValue((a, b, c), out var lst))
                                foreach (var j in lst)
                                    if (p.DistanceTo(m.v[j]) <= distance) parent[find(i)] = find(j);
                if (!grid.TryGetValue((gx, gy, gz), out var own)) grid[(gx, gy, gz)] = own = new List<int>();
                own.Add(i);
            }
            foreach (var g in Enumerable.Range(0, cnt).GroupBy(find))
            {
                if (g.Count() < 2) continue;
                var avg = g.Aggregate(Point3d.Origin, (s, i) => s + (Point3d)m.v[i]) / g.Count();
                foreach (var i in g) m.v[i] = (Point3f)avg;
            }
            return true;
        }
        // Vertices with the same location (and normal/colour unless ignored) become one.
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            bool hn = m.n.Count == m.v.Count, hc = m.colors.Count == m.v.Count;
            var map = new int[m.v.Count]; var seen = new Dictionary<string, int>();
            var keep = new List<int>();
            for (int i = 0; i < m.v.Count; i++)
            {
                string k = m.v[i].ToString() + (hn && !ignoreNormals ? "|" + m.n[i] : "") + (hc && !ignoreAdditional ? "|" + m.colors[i] : "");
                if (!seen.TryGetValue(k, out int j)) { seen[k] = j = keep.Count; keep.Add(i); }
                map[i] = j;
            }
            if (hn) m.n = keep.Select(i => m.n[i]).ToList();
            if (hc) m.colors = keep.Select(i => m.colors[i]).ToList();
            m.v = keep.Select(i => m.v[i]).ToList();
            m.f = m.f.Select(x => new MeshFace(map[x.A], map[x.B], map[x.C], map[x.D])).ToList();
            return true;
        }
        public IEnumerator<Point3f> GetEnumerator() => m.v.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        readonly Mesh m;
        internal MeshFaceList(Mesh mesh) { m = mesh; }
        public int Count => m.f.Count;
        public MeshFace this[int index] { get => m.f[index]; set => m.f[index] = value; }
        public int AddFace(MeshFace face) { m.f.Add(face); return m.f.Count - 1; }
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        public MeshFace GetFace(int index) => m.f[index];
        public void RemoveAt(int index) => m.f.RemoveAt(index);
        public void Clear() => m.f.Clear();
        public IEnumerator<MeshFace> GetEnumerator() => m.f.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexNormalList : IEnumerable<Vector3f>
    {
        readonly Mesh m;
        internal MeshVertexNormalList(Mesh mesh) { m = mesh; }
        public int Count => m.n.Count;
        public Vector3f this[int index] { get => m.n[index]; set => m.n[index] = value; }
        public int Add(Vector3d normal) { m.n.Add((Vector3f)normal); return m.n.Count - 1; }
        public void Clear() => m.n.Clear();
        public bool ComputeNormals()
        {
            var sum = new Vector3d[m.v.Count];
            foreach (var x in m.f)
            {
                var fnv = m.FaceNormal(x);
                for (int k = 0; k < (x.IsTriangle ? 3 : 4); k++) sum[x[k]] += fnv;
            }
            m.n = sum.Select(s => { s.Unitize(); return (Vector3f)s; }).ToList();
            return true;
        }
        public IEnumerator<Vector3f> GetEnumerator() => m.n.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexColorList : IEnumerable<Color>
    {
        readonly Mesh m;
        internal MeshVertexColorList(Mesh mesh) { m = mesh; }
        public int Count => m.colors.Count;
        public Color this[int index] { get => Color.FromArgb(m.colors[index]); set => m.colors[index] = value.ToArgb(); }
        public int Add(Color color) { m.colors.Add(color.ToArgb()); return m.colors.Count - 1; }
        public int Add(int red, int green, int blue) => Add(Color.FromArgb(red, green, blue));
        public bool SetColor(int index, Color color) { m.colors[index] = color.ToArgb(); return true; }
        public void Clear() => m.colors.Clear();
        public IEnumerator<Color> GetEnumerator() => m.colors.Select(c => Color.FromArgb(c)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Edges between topological vertices (mesh vertices grouped by location); built when requested.
    public class MeshTopologyEdgeList
    {
        readonly Mesh m;
        readonly List<(int a, int b)> edges = new List<(int, int)>();
        readonly List<List<int>> faces = new List<List<int>>();
        readonly List<HashSet<(int, int)>> vertexPairs = new List<HashSet<(int, int)>>();
        readonly List<Point3d> topo = new List<Point3d>();
        internal MeshTopologyEdgeList(Mesh mesh)
        {
            m = mesh;
            var tv = new int[m.v.Count]; var pos = new Dictionary<Point3f, int>();
            for (int i = 0; i < m.v.Count; i++)
            {
                if (!pos.TryGetValue(m.v[i], out int t)) { pos[m.v[i]] = t = topo.Count; topo.Add(m.v[i]); }
                tv[i] = t;
            }
            var index = new Dictionary<(int, int), int>();
            for (int fi = 0; fi < m.f.Count; fi++)
            {
                var x = m.f[fi]; int c = x.IsTriangle ? 3 : 4;
                for (int k = 0; k < c; k++)
                {
                    int va = x[k], vb = x[(k + 1) % c];
                    int ta = tv[va], tb = tv[vb];
                    if (ta == tb) continue;
                    var key = (Math.Min(ta, tb), Math.Max(ta, tb));
                    if (!index.TryGetValue(key, out int e))
                    {
                        index[key] = e = edges.Count; edges.Add(key); faces.Add(new List<int>()); vertexPairs.Add(new HashSet<(int, int)>());
                    }
                    faces[e].Add(fi);
                    vertexPairs[e].Add(tv[va] < tv[vb] ? (va, vb) : (vb, va));
                }
            }
        }
        public int Count => edges.Count;
        public Line EdgeLine(int topologyEdgeIndex) => new Line(topo[edges[topologyEdgeIndex].a], topo[edges[topologyEdgeIndex].b]);
        public int[] GetConnectedFaces(int topologyEdgeIndex) => faces[topologyEdgeIndex].ToArray();
        // Unwelded: the faces on this edge do not share the same mesh vertices.
        public bool IsEdgeUnwelded(int topologyEdgeIndex) => vertexPairs[topologyEdgeIndex].Count > 1;
    }
}
