// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: data trees
// (GH_Path, IGH_Structure, GH_Structure<T>). Branches are kept sorted by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        readonly int[] m_idx;
        public GH_Path() : this(0) { }
        public GH_Path(params int[] indices) { m_idx = (int[])indices.Clone(); }
        public int Length => m_idx.Length;
        public int this[int index] => m_idx[index];
        public int[] Indices => (int[])m_idx.Clone();
        public GH_Path AppendElement(int element) => new GH_Path(m_idx.Concat(new[] { element }).ToArray());
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (m_idx[i] != other.m_idx[i]) return m_idx[i].CompareTo(other.m_idx[i]);
            return Length.CompareTo(other.Length);
        }
        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;
        public override int GetHashCode() => m_idx.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", m_idx) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        readonly List<GH_Path> m_paths = new List<GH_Path>();
        readonly List<List<T>> m_data = new List<List<T>>();

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public IList<List<T>> Branches => m_data.AsReadOnly();
        public int PathCount => m_paths.Count;
        public int DataCount => m_data.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        public List<T> EnsurePath(GH_Path path)
        {
            int i = m_paths.IndexOf(path);
            if (i >= 0) return m_data[i];
            i = m_paths.FindIndex(p => p.CompareTo(path) > 0);
            if (i < 0) i = m_paths.Count;
            m_paths.Insert(i, path);
            m_data.Insert(i, new List<T>());
            return m_data[i];
        }
        public List<T> get_Branch(GH_Path path) { int i = m_paths.IndexOf(path); return i < 0 ? null : m_data[i]; }
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data) => AppendRange(data, new GH_Path(0));
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public IEnumerable<T> AllData(bool skipNulls) => m_data.SelectMany(b => b).Where(x => !skipNulls || x != null);
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();
        public void Clear() { m_paths.Clear(); m_data.Clear(); }
        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}
