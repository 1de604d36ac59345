// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: GH_Component with its
// param managers and the solution through IGH_DataAccess (iteration over item inputs, longest list),
// and the custom preview component (Grasshopper.Kernel.Components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Declares only part of Grasshopper's IGH_DataAccess; members there such as DisableGapLogic
    /// and AbortComponentSolution have no counterpart in this stub.
    /// </summary>
    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }

        // Clears the runtime messages and the outputs (inputs keep what the host put in them).
        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Output) p.ClearData();
        }

        // One solution: required inputs without data stop it with a warning; otherwise SolveInstance
        // runs once per iteration and exceptions become error messages.
        public override void ComputeData()
        {
            ClearData();
            Phase = GH_SolutionPhase.Computing;
            var missing = Params.Input.Where(p => !p.Optional && GH_DataAccess.Data(p).IsEmpty).ToList();
            foreach (var p in missing) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
            BeforeSolveInstance();
            if (missing.Count == 0)
            {
                var da = new GH_DataAccess(this);
                for (da.Iteration = 0; da.Iteration < da.Count; da.Iteration++)
                {
                    try { SolveInstance(da); }
                    catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
                }
            }
            AfterSolveInstance();
            if (Phase == GH_SolutionPhase.Computing) Phase = missing.Count == 0 ? GH_SolutionPhase.Computed : GH_SolutionPhase.Failed;
        }

        // Preview: by default the previewable items of the outputs.
        public bool Hidden { get; set; }
        public virtual bool IsPreviewCapable => Params.Output.Any(p => p is IGH_PreviewObject);
        public virtual BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var p in Params.Output) box.Union(GH_PreviewUtil.Box(p.VolatileData));
                return box;
            }
        }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { foreach (var p in Params.Output) GH_PreviewUtil.Wires(p.VolatileData, args); }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { foreach (var p in Params.Output) GH_PreviewUtil.Meshes(p.VolatileData, args); }

        public abstract class GH_ParamManager
        {
            readonly GH_Component m_owner;
            readonly List<IGH_Param> m_list;
            internal GH_ParamManager(GH_Component owner, List<IGH_Param> list) { m_owner = owner; m_list = list; }

            public int ParamCount => m_list.Count;
            public IGH_Param this[int index] => m_list[index];

            public int AddParameter(IGH_Param param)
            {
                if (param is GH_DocumentObject d) d.m_owner = m_owner;
                m_list.Add(param);
                return m_list.Count - 1;
            }
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                return AddParameter(param);
            }
            internal int Add(IGH_PersistentParam param, string name, string nickname, string description, GH_ParamAccess access, object @default)
            {
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Boolean(), name, nickname, description, access);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Colour(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Integer(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Point(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Curve(), name, nickname, description, access);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Line(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Plane(), name, nickname, description, access);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Rectangle(), name, nickname, description, access);
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Surface(), name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Mesh(), name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) => Add(new Param_Colour(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(new Param_String(), name, nickname, description, access, @default);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
            public void RegisterParam(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) => AddParameter(param, name, nickname, description, access);
        }
    }

    // Iterations: the longest item count among item inputs (the last item repeats), and the branch
    // count of list inputs. Outputs: items go to {0}; lists to {0}, or {0;i} when there are several
    // iterations; trees keep their paths.
    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component m_c;
        internal readonly int Count;
        public int Iteration { get; internal set; }

        internal GH_DataAccess(GH_Component component)
        {
            m_c = component;
            // An item input adds up its items over all branches as one flat list, so two branches
            // of three items each give six iterations; Grasshopper instead matches item inputs
            // branch by branch and takes the longest list within each branch.
            Count = m_c.Params.Input.Select(p => p.Access == GH_ParamAccess.item ? Data(p).DataCount
                                               : p.Access == GH_ParamAccess.list ? Data(p).PathCount : 1).DefaultIfEmpty(1).Max();
            Count = Math.Max(1, Count);
        }

        internal static IGH_Structure Data(IGH_Param p) =>
            p.VolatileData.IsEmpty && p is IGH_PersistentParam pp ? pp.PersistentData : p.VolatileData;

        IGH_Structure In(int index) => Data(m_c.Params.Input[index]);
        int Find(string name) => m_c.Params.Input.FindIndex(p => p.Name == name || p.NickName == name);

        bool Cast<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T t) { value = t; return true; }
            if (goo.CastTo(out value)) return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                var g = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (g.CastFrom(goo)) { value = (T)g; return true; }
            }
            m_c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = In(index).AllData(false).ToList();
            // The item is picked from the flattened data of every branch, whichever branch it came
            // from, unlike Grasshopper, which takes it from the branch being matched.
            if (items.Count == 0 || !Cast(items[Math.Min(Iteration, items.Count - 1)], out T value)) return false;
            destination = value;
            return true;
        }
        public bool GetData<T>(string name, ref T destination) => GetData(Find(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = In(index);
            if (data.IsEmpty) return false;
            foreach (IGH_Goo goo in data.get_Branch(data.Paths[Math.Min(Iteration, data.PathCount - 1)]))
            {
                if (goo == null) list.Add(default);
                else if (Cast(goo, out T value)) list.Add(value);
            }
            return true;
        }
        public bool GetDataList<T>(string name, List<T> list) => GetDataList(Find(name), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var data = In(index);
            tree = data as GH_Structure<T>;
            if (tree != null) return true;
            tree = new GH_Structure<T>();
            foreach (var path in data.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (IGH_Goo goo in data.get_Branch(path)) branch.Add(Cast(goo, out T value) ? value : default);
            }
            return true;
        }

        void Put(int index, GH_Path path, IEnumerable data)
        {
            var p = m_c.Params.Output[index];
            int n = p.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count;
            p.AddVolatileDataList(path, data ?? new object[0]);
            foreach (var m in p.RuntimeMessages(GH_RuntimeMessageLevel.Error).Skip(n)) m_c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, m);
        }
        /// <summary>
        /// The output path ignores the input paths here; in Grasshopper, output branches follow the
        /// paths of the input branches being solved.
        /// </summary>
        public bool SetData(int paramIndex, object data) { Put(paramIndex, new GH_Path(0), new[] { data }); return true; }
        public bool SetDataList(int paramIndex, IEnumerable data) { Put(paramIndex, Count > 1 ? new GH_Path(0, Iteration) : new GH_Path(0), data); return true; }
        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            foreach (var path in tree.Paths) Put(paramIndex, path, tree.get_Branch(path));
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Components
{
    public abstract class GH_CustomPreviewComponent : GH_Component
    {
        protected GH_CustomPreviewComponent() : base("Custom Preview", "Preview", "Custom geometry preview", "Display", "Preview") { }
        public virtual void AppendRenderGeometry(GH_RenderArgs args) { }
    }

    public struct GH_CustomPreviewItem
    {
        public IGH_PreviewData Geometry;
        public Rhino.Display.DisplayMaterial Shader;
        public Color Colour;
        public GH_Material Material;
    }
}
