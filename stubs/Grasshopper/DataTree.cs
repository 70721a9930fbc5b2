// Stand-in for the Grasshopper host, which these machines lack: data trees and their paths. It is not the
// real program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    public struct GH_Path : IComparable<GH_Path>
    {
        public readonly int Index;

        public GH_Path(int index) { Index = index; }

        public int CompareTo(GH_Path other) { return Index.CompareTo(other.Index); }

        public override string ToString() { return "{" + Index + "}"; }
    }

    public interface IGH_DataTree
    {
        int BranchCount { get; }
        IList<GH_Path> Paths { get; }
        IEnumerable Items(int branch);
    }
}

namespace Grasshopper
{
    /// <summary>Branches of items, each at a path, kept in path order.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly List<List<T>> branches = new List<List<T>>();

        public int BranchCount { get { return branches.Count; } }
        public IList<GH_Path> Paths { get { return paths.AsReadOnly(); } }

        public List<T> Branch(int index) { return branches[index]; }

        IEnumerable IGH_DataTree.Items(int branch) { return branches[branch]; }

        public IEnumerable<T> AllData() { return branches.SelectMany(b => b); }

        public T this[GH_Path path, int index] { get { return EnsurePath(path)[index]; } }

        public List<T> EnsurePath(GH_Path path)
        {
            int at = paths.BinarySearch(path);
            if (at >= 0) return branches[at];
            paths.Insert(~at, path);
            branches.Insert(~at, new List<T>());
            return branches[~at];
        }

        public void Add(T data, GH_Path path) { EnsurePath(path).Add(data); }

        /// <summary>Adds to the last branch, or to {0} when there is none.</summary>
        public void Add(T data)
        {
            if (branches.Count == 0) EnsurePath(new GH_Path(0));
            branches[branches.Count - 1].Add(data);
        }

        /// <summary>Puts the item at the index, replacing one already there; a shorter branch is padded with defaults.</summary>
        public void Insert(T data, GH_Path path, int index)
        {
            var branch = EnsurePath(path);
            while (branch.Count <= index) branch.Add(default(T));
            branch[index] = data;
        }

        public void Clear()
        {
            paths.Clear();
            branches.Clear();
        }
    }
}
