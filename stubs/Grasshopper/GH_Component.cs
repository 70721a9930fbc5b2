// Stand-in for the Grasshopper host, which these machines lack: only what the plug-in calls, and what
// example/ needs to place, wire and solve components. It is not the real program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    /// <summary>The kind of data a parameter holds; the host reads typed-in values by it.</summary>
    public enum GH_ParamKind { Text, Number, Integer, Boolean, Point, Vector, Surface, Brep, Curve }

    public class GH_Param
    {
        public string Name, NickName, Description;
        public GH_ParamKind Kind;
        public GH_ParamAccess Access;
        public bool Optional, Hidden;
        public GH_Component Owner;
        /// <summary>Values the host gives an input; used while no output is wired into it.</summary>
        public readonly List<object> PersistentData = new List<object>();
        /// <summary>Outputs wired into this input.</summary>
        public readonly List<GH_Param> Sources = new List<GH_Param>();
        /// <summary>What the last solution set on an output.</summary>
        public readonly DataTree<object> VolatileData = new DataTree<object>();

        internal List<object> Collect()
        {
            // Data from every wired output is flattened into one list, whatever its branches; the
            // Grasshopper host keeps the tree structure and matches branches across inputs.
            return Sources.Count == 0 ? PersistentData : Sources.SelectMany(s => s.VolatileData.AllData()).ToList();
        }
    }

    public abstract class GH_ParamManager
    {
        readonly GH_Component owner;
        readonly List<GH_Param> list;

        internal GH_ParamManager(GH_Component owner, List<GH_Param> list)
        {
            this.owner = owner;
            this.list = list;
        }

        public GH_Param this[int index] { get { return list[index]; } }

        void Add(GH_ParamKind kind, string name, string nickname, string description, GH_ParamAccess access)
        {
            list.Add(new GH_Param { Kind = kind, Name = name, NickName = nickname, Description = description, Access = access, Owner = owner });
        }

        /// <summary>
        /// These return nothing in this stub, whereas Grasshopper's Add...Parameter methods return
        /// the index of the new parameter.
        /// </summary>
        public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(GH_ParamKind.Text, name, nickname, description, access); }
        public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(GH_ParamKind.Boolean, name, nickname, description, access); }
        public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(GH_ParamKind.Number, name, nickname, description, access); }
        public void AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(GH_ParamKind.Point, name, nickname, description, access); }
        public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Text, name, nickname, description, access); }
        public void Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Integer, name, nickname, description, access); }
        public void Register_BooleanParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Boolean, name, nickname, description, access); }
        public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Number, name, nickname, description, access); }
        public void Register_PointParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Point, name, nickname, description, access); }
        public void Register_VectorParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Vector, name, nickname, description, access); }
        public void Register_SurfaceParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Surface, name, nickname, description, access); }
        public void Register_BRepParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Brep, name, nickname, description, access); }
        public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) { Add(GH_ParamKind.Curve, name, nickname, description, access); }
        public void HideParameter(int index) { list[index].Hidden = true; }
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Inputs) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Outputs) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;

        public GH_DataAccess(GH_Component component) { this.component = component; }

        /// <summary>Converts a value to the type asked for: numbers between themselves, text to numbers and booleans.</summary>
        static bool Convert<T>(object value, out T result)
        {
            result = default(T);
            if (value is T) { result = (T)value; return true; }
            if (typeof(T) == typeof(string)) { result = (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
            try { result = (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); return true; }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) { return false; }
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = component.Inputs[index].Collect();
            T value;
            // Only the first collected item is read. In Grasshopper, an item-access input gives
            // the item for the current iteration, so each item is seen in turn.
            if (items.Count == 0 || !Convert(items[0], out value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var items = component.Inputs[index].Collect();
            foreach (var item in items)
            {
                T value;
                if (Convert(item, out value)) list.Add(value);
            }
            return items.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            // Every item lands on path {0}; Grasshopper puts each iteration's output on its own
            // path.
            component.Outputs[index].VolatileData.Add(data, new GH_Path(0));
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var tree = component.Outputs[index].VolatileData;
            tree.EnsurePath(new GH_Path(0));
            foreach (var item in data) tree.Add(item, new GH_Path(0));
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            var output = component.Outputs[index].VolatileData;
            for (int b = 0; b < tree.BranchCount; b++)
            {
                output.EnsurePath(tree.Paths[b]);
                foreach (var item in tree.Items(b)) output.Add(item, tree.Paths[b]);
            }
            return true;
        }
    }

    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
    }

    class GH_PreviewArgs : IGH_PreviewArgs
    {
        public Rhino.Display.DisplayPipeline Display { get; set; }
    }

    public abstract class GH_Component
    {
        public readonly string Name, NickName, Description, Category, SubCategory;
        public readonly List<GH_Param> Inputs = new List<GH_Param>();
        public readonly List<GH_Param> Outputs = new List<GH_Param>();
        internal GH_Document Document;
        internal bool Expired = true;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon { get { return null; } }
        /// <summary>The icon as the host shows it.</summary>
        public Bitmap Icon_24x24 { get { return Icon; } }
        public virtual bool IsPreviewCapable { get { return false; } }

        public GH_Param Input(string nickname) { return Inputs.First(p => p.NickName == nickname); }
        public GH_Param Output(string nickname) { return Outputs.First(p => p.NickName == nickname); }

        public virtual void ClearData()
        {
            foreach (var output in Outputs) output.VolatileData.Clear();
        }

        /// <summary>
        /// The base body draws nothing here, while Grasshopper's base implementation draws the
        /// default preview of the component's outputs.
        /// </summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public GH_Document OnPingDocument() { return Document; }

        /// <summary>Expires this component and what it feeds; with recompute, solves them at once unless a solution runs on this thread.</summary>
        public void ExpireSolution(bool recompute)
        {
            if (Document == null) Expired = true;
            else Document.Expire(this, recompute);
        }

        public void ExpirePreview(bool redraw)
        {
            if (redraw && Document != null) Document.Redraw();
        }

        /// <summary>Clears the outputs, then solves once unless a required input has no data.</summary>
        internal void Solve()
        {
            ClearData();
            if (Inputs.Any(p => !p.Optional && p.Collect().Count == 0)) return;
            // SolveInstance runs once per solution here. Grasshopper calls it once for each item
            // combination when item-access inputs hold several items.
            SolveInstance(new GH_DataAccess(this));
        }
    }
}
