// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: document objects,
// runtime messages, params (volatile and persistent data), preview interfaces and arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 256 }
    public enum GH_GetterResult { success, cancel, accept }
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription() { }
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory;
        }
        public GH_InstanceDescription(IGH_InstanceDescription other)
            : this(other.Name, other.NickName, other.Description, other.Category, other.SubCategory) { }
        public string Name { get; set; } = "";
        public string NickName { get; set; } = "";
        public string Description { get; set; } = "";
        public string Category { get; set; } = "";
        public string SubCategory { get; set; } = "";
    }

    public interface IGH_Attributes
    {
        bool Selected { get; set; }
        IGH_DocumentObject DocObject { get; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        Guid InstanceGuid { get; }
        IGH_Attributes Attributes { get; }
        GH_Exposure Exposure { get; }
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        internal GH_Document m_document;
        internal GH_DocumentObject m_owner; // the component a param belongs to

        protected GH_DocumentObject(IGH_InstanceDescription tag) : base(tag) { Attributes = new GH_ComponentAttributes(this); }

        public abstract Guid ComponentGuid { get; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
        public IGH_Attributes Attributes { get; set; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public virtual GH_Document OnPingDocument() => m_document ?? m_owner?.OnPingDocument();
        // Called by GH_Document.RemoveObject once the object is out of the document.
        public virtual void RemovedFromDocument(GH_Document document) { }
        // Expiring a param expires its component; recompute schedules a solution of the document
        // for the next time the host goes idle (RhinoApp.Idle).
        public virtual void ExpireSolution(bool recompute)
        {
            m_owner?.ExpireSolution(false);
            if (recompute) OnPingDocument()?.ScheduleSolution(0);
        }
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        GH_SolutionPhase Phase { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearRuntimeMessages();
        void ClearData();
        void ComputeData();
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag) { }

        public GH_SolutionPhase Phase { get; set; }
        public GH_RuntimeMessageLevel RuntimeMessageLevel => m_messages.Select(m => m.Key).DefaultIfEmpty(GH_RuntimeMessageLevel.Blank).Max();
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public void ClearRuntimeMessages() => m_messages.Clear();
        public virtual void ClearData() => ClearRuntimeMessages();
        public virtual void ComputeData() => Phase = GH_SolutionPhase.Computed;
        public override void ExpireSolution(bool recompute)
        {
            Phase = GH_SolutionPhase.Blank;
            base.ExpireSolution(recompute);
        }
    }

    // Host side: VolatileData holds what the host (AddVolatileData*) or the solution put in the
    // param; a persistent param with no volatile data feeds its PersistentData (defaults) instead.
    public interface IGH_Param : IGH_ActiveObject
    {
        bool Optional { get; set; }
        GH_ParamAccess Access { get; set; }
        Type Type { get; }
        string TypeName { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void AddVolatileDataTree(IGH_Structure tree);
    }

    public interface IGH_PersistentParam : IGH_Param
    {
        IGH_Structure PersistentData { get; }
        void SetPersistentData(params object[] values);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        readonly GH_Structure<T> m_data = new GH_Structure<T>();

        protected GH_Param(IGH_InstanceDescription tag) : base(tag) { }
        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag) { Access = access; }

        public bool Optional { get; set; }
        public GH_ParamAccess Access { get; set; }
        public Type Type => typeof(T);
        public string TypeName => typeof(T).Name.Replace("GH_", "");
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        // Sets the item at index (padding the branch with nulls), or appends when index is the count.
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var branch = m_data.EnsurePath(path);
            while (branch.Count < index) branch.Add(null);
            if (index < branch.Count) branch[index] = Convert(data);
            else branch.Add(Convert(data));
        }
        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            var branch = m_data.EnsurePath(path);
            foreach (var item in list) branch.Add(Convert(item));
        }
        public void AddVolatileDataTree(IGH_Structure tree)
        {
            foreach (var path in tree.Paths) AddVolatileDataList(path, tree.get_Branch(path));
        }
        public override void ClearData() { base.ClearData(); m_data.Clear(); }

        protected virtual T InstantiateT() => typeof(T).IsAbstract || typeof(T).IsInterface ? null : (T)Activator.CreateInstance(typeof(T));

        // Raw values and other goo go through T's CastFrom, then the source goo's CastTo.
        internal T Convert(object data)
        {
            if (data == null || data is T) return (T)data;
            T goo = InstantiateT();
            if (goo != null && goo.CastFrom(data)) return goo;
            if (data is IGH_Goo g && g.CastTo(out T cast)) return cast;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(data as IGH_Goo)?.TypeName ?? data.GetType().Name} to {TypeName}");
            return null;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentParam where T : class, IGH_Goo
    {
        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        IGH_Structure IGH_PersistentParam.PersistentData => PersistentData;
        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            PersistentData.AppendRange(values.Select(Convert), new GH_Path(0));
        }

        /// <summary>
        /// These return cancel here, whereas in Grasshopper Prompt_Singular and Prompt_Plural are
        /// abstract and each persistent param must override them.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
        protected virtual ToolStripMenuItem Menu_CustomSingleValueItem() => null;
        protected virtual ToolStripMenuItem Menu_CustomMultiValueItem() => null;
    }

    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T>, IGH_PreviewObject where T : class, IGH_GeometricGoo
    {
        protected GH_PersistentGeometryParam(IGH_InstanceDescription tag) : base(tag) { }

        public virtual bool Hidden { get; set; }
        public virtual bool IsPreviewCapable => true;
        public virtual BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public virtual void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);
        protected BoundingBox Preview_ComputeClippingBox() => GH_PreviewUtil.Box(VolatileData);
        protected void Preview_DrawWires(IGH_PreviewArgs args) => GH_PreviewUtil.Wires(VolatileData, args);
        protected void Preview_DrawMeshes(IGH_PreviewArgs args) => GH_PreviewUtil.Meshes(VolatileData, args);
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
        RhinoViewport Viewport { get; }
        int DefaultCurveThickness { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        DisplayMaterial ShadeMaterial { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        MeshingParameters MeshingParameters { get; }
    }

    // Host side: new GH_PreviewArgs(pipeline[, viewport]) and pass it to DrawViewportWires/Meshes.
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display, RhinoViewport viewport = null) { Display = display; Viewport = viewport; }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
        public int DefaultCurveThickness { get; set; } = 1;
        public Color WireColour { get; set; } = Color.FromArgb(150, 0, 0);
        public Color WireColour_Selected { get; set; } = Color.FromArgb(30, 200, 30);
        public DisplayMaterial ShadeMaterial { get; set; } = new DisplayMaterial(Color.FromArgb(150, 0, 0));
        public DisplayMaterial ShadeMaterial_Selected { get; set; } = new DisplayMaterial(Color.FromArgb(30, 200, 30));
        public MeshingParameters MeshingParameters { get; set; }
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color colour, int thickness)
        {
            Viewport = viewport; Pipeline = pipeline; Color = colour; Thickness = thickness;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing)
        {
            Viewport = viewport; Pipeline = pipeline; Material = material; MeshingParameters = meshing;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }

    public class GH_RenderArgs { }

    // Default previews: the IGH_PreviewData items of a data tree, and the plain geometry kinds.
    static class GH_PreviewUtil
    {
        internal static BoundingBox Box(IGH_Structure data)
        {
            var box = BoundingBox.Empty;
            foreach (var item in data.AllData(true).OfType<IGH_PreviewData>()) box.Union(item.ClippingBox);
            return box;
        }
        internal static void Wires(IGH_Structure data, IGH_PreviewArgs args)
        {
            var a = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour, args.DefaultCurveThickness);
            foreach (var item in data.AllData(true).OfType<IGH_PreviewData>()) item.DrawViewportWires(a);
        }
        internal static void Meshes(IGH_Structure data, IGH_PreviewArgs args)
        {
            var a = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial, args.MeshingParameters);
            foreach (var item in data.AllData(true).OfType<IGH_PreviewData>()) item.DrawViewportMeshes(a);
        }
        internal static void Wires(object value, GH_PreviewWireArgs a)
        {
            switch (value)
            {
                case Curve c: a.Pipeline.DrawCurve(c, a.Color, a.Thickness); break;
                case Brep b: foreach (var c in b.DuplicateEdgeCurves(false)) a.Pipeline.DrawCurve(c, a.Color, a.Thickness); break;
                case Line l: a.Pipeline.DrawLine(l, a.Color, a.Thickness); break;
                case Rectangle3d r: a.Pipeline.DrawCurve(r.ToPolyline().ToPolylineCurve(), a.Color, a.Thickness); break;
                case Point3d p: a.Pipeline.DrawPoints(new[] { p }, PointStyle.Circle, 3, a.Color); break;
                case Plane pl:
                    a.Pipeline.DrawLine(new Line(pl.Origin, pl.Origin + pl.XAxis), Color.Red, a.Thickness);
                    a.Pipeline.DrawLine(new Line(pl.Origin, pl.Origin + pl.YAxis), Color.Green, a.Thickness);
                    break;
            }
        }
        internal static void Meshes(object value, GH_PreviewMeshArgs a)
        {
            // Only meshes get a shaded preview here; Grasshopper also draws breps and surfaces
            // shaded.
            if (value is Mesh m) a.Pipeline.DrawMeshShaded(m, a.Material);
        }
    }
}
