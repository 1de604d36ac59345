// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.DocObjects, the
// document's components (layers, materials, dimension styles, hatch patterns, groups, block
// definitions), object attributes with user strings, document objects, object references and the
// arguments of the document's events. Components and attributes serialize to the JSON model format
// (see FileIO/File3dm.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ModelComponentType
    {
        Unset, Image, TextureMapping, Material, LinePattern, Layer, Group, TextStyle, DimStyle, RenderLight,
        HatchPattern, InstanceDefinition, ModelGeometry, HistoryRecord, Mixed
    }

    public abstract class ModelComponent
    {
        public virtual Guid Id { get; set; }
        public int Index { get; set; } = -1;
        public string Name { get; set; }
        [JsonIgnore] public virtual ModelComponentType ComponentType => ModelComponentType.Unset;
        internal T Copy<T>() where T : ModelComponent => (T)MemberwiseClone();
    }

    public class Layer : ModelComponent
    {
        public Color Color { get; set; } = Color.Black;
        public Guid ParentLayerId { get; set; }
        public int RenderMaterialIndex { get; set; } = -1;
        [JsonIgnore] public Render.RenderMaterial RenderMaterial { get; set; }
    }

    public class Material : ModelComponent
    {
        public Color DiffuseColor { get; set; } = Color.White;
    }

    public class Group : ModelComponent { }

    public class DimensionStyle : ModelComponent
    {
        public double DimensionScale { get; set; } = 1;
        public int LengthResolution { get; set; } = 2;
        public double ArrowLength { get; set; } = 1;
        public double LeaderArrowLength { get; set; } = 1;
        public double TextGap { get; set; } = 0.25;
        public double TextHeight { get; set; } = 1;
        public bool FixedExtensionOn { get; set; }
        public double FixedExtensionLength { get; set; } = 1;
        public DimensionStyle Duplicate() => Copy<DimensionStyle>();
    }

    public class HatchPattern : ModelComponent
    {
        public static class Defaults
        {
            public static HatchPattern Solid => new HatchPattern { Name = "Solid" };
            public static HatchPattern Hatch1 => new HatchPattern { Name = "Hatch1" };
        }
    }

    public class InstanceDefinitionGeometry : ModelComponent
    {
        public string Description { get; set; } = "";
        [JsonProperty("ObjectIds")] internal List<Guid> objectIds = new List<Guid>();
        public Guid[] GetObjectIds() => objectIds.ToArray();
        internal T CopyAs<T>() where T : InstanceDefinitionGeometry, new() =>
            new T { Name = Name, Id = Id, Index = Index, Description = Description, objectIds = new List<Guid>(objectIds) };
    }

    public class InstanceDefinition : InstanceDefinitionGeometry { }

    public class ConstructionPlane
    {
        public string Name { get; set; }
        public Plane Plane { get; set; } = Plane.WorldXY;
        public double GridSpacing { get; set; } = 1;
        public int GridLineCount { get; set; } = 70;
        public bool DepthBuffered { get; set; } = true;
        public int ThickLineFrequency { get; set; } = 5;
        public Color ThickLineColor { get; set; } = Color.FromArgb(130, 130, 130);
        public Color ThinLineColor { get; set; } = Color.FromArgb(150, 150, 150);
        public Color GridXColor { get; set; } = Color.FromArgb(150, 75, 75);
        public Color GridYColor { get; set; } = Color.FromArgb(75, 150, 75);
    }

    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }
    public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2, Auto = 3 }
    public enum TextVerticalAlignment { Top = 0, MiddleOfTop = 1, BottomOfTop = 2, Middle = 3, MiddleOfBottom = 4, Bottom = 5, BottomOfBoundary = 6 }

    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100,
        Annotation = 0x200, InstanceDefinition = 0x800, InstanceReference = 0x1000, TextDot = 0x2000,
        Hatch = 0x10000, Extrusion = 0x40000000, AnyObject = 0x0FFFFFFF
    }

    // User strings and group memberships serialize with the attributes (so a JSON comparison of
    // two attributes sees them, and the model file keeps them).
    public class ObjectAttributes
    {
        [JsonProperty("UserStrings")] internal Dictionary<string, string> userStrings = new Dictionary<string, string>();
        [JsonProperty("Groups")] internal List<int> groups = new List<int>();

        public Guid ObjectId { get; set; }
        public string Name { get; set; }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public ObjectMaterialSource MaterialSource { get; set; }
        public int DisplayOrder { get; set; }

        public ObjectAttributes Duplicate()
        {
            var a = (ObjectAttributes)MemberwiseClone();
            a.userStrings = new Dictionary<string, string>(userStrings);
            a.groups = new List<int>(groups);
            return a;
        }

        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out var v) ? v : null;

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (value == null) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }
    }

    public class RhinoObject
    {
        internal ObjectAttributes committed;   // the attributes as last committed, for the events' OldAttributes
        internal bool selected, idefMember;    // idefMember: geometry of a block definition, not in model space

        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = doc; Geometry = geometry; Attributes = attributes; committed = attributes.Duplicate();
        }

        public RhinoDoc Document { get; }
        public GeometryBase Geometry { get; }
        // The live attributes: changes made to them count at once; CommitChanges tells the document.
        public ObjectAttributes Attributes { get; set; }
        public Guid Id => Attributes.ObjectId;

        /// <summary>
        /// The result is only one of Curve, Hatch, Annotation, InstanceReference, Mesh, Brep,
        /// Surface or None. Point, point cloud and text dot geometry all give None here, where
        /// Rhino reports Point, PointSet and TextDot.
        /// </summary>
        public ObjectType ObjectType =>
            Geometry is Curve ? ObjectType.Curve : Geometry is Hatch ? ObjectType.Hatch :
            Geometry is AnnotationBase ? ObjectType.Annotation : Geometry is InstanceReferenceGeometry ? ObjectType.InstanceReference :
            Geometry is Mesh ? ObjectType.Mesh : Geometry is Brep ? ObjectType.Brep : Geometry is Surface ? ObjectType.Surface : ObjectType.None;

        public bool CommitChanges() => Document.Objects.SetAttributes(this, Attributes);
    }

    public class ObjRef : IDisposable
    {
        readonly RhinoDoc doc;
        public ObjRef(RhinoObject rhinoObject) : this(rhinoObject.Document, rhinoObject.Id, -1) { }
        public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc, id, -1) { }
        internal ObjRef(RhinoDoc doc, Guid id, int componentIndex)
        {
            this.doc = doc; ObjectId = id;
            // Any index of 0 or more is marked as a polycurve segment, whatever the referenced
            // geometry is. A negative index gives an invalid component index.
            GeometryComponentIndex = new ComponentIndex(componentIndex < 0 ? ComponentIndexType.InvalidType : ComponentIndexType.PolycurveSegment, componentIndex);
        }

        public Guid ObjectId { get; }
        public ComponentIndex GeometryComponentIndex { get; }
        public RhinoObject Object() => doc?.Objects.FindId(ObjectId);
        // A copy, as in Rhino: editing it leaves the document's curve alone.
        public Curve Curve() => (Object()?.Geometry as Curve)?.DuplicateCurve();
        public void Dispose() { }
    }

    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        internal DocumentOpenEventArgs(RhinoDoc doc, string fileName) : base(doc) { FileName = fileName; }
        public string FileName { get; }
    }

    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoDoc doc, bool selected, RhinoObject[] objects) { Document = doc; Selected = selected; RhinoObjects = objects; }
        public RhinoDoc Document { get; }
        public bool Selected { get; }
        public RhinoObject[] RhinoObjects { get; }
    }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs
    {
        internal RhinoDeselectAllObjectsEventArgs(RhinoDoc doc, int count) { Document = doc; ObjectCount = count; }
        public RhinoDoc Document { get; }
        public int ObjectCount { get; }
    }

    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        internal RhinoReplaceObjectEventArgs(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject) { Document = doc; OldRhinoObject = oldObject; NewRhinoObject = newObject; }
        public RhinoDoc Document { get; }
        public Guid ObjectId => NewRhinoObject.Id;
        public RhinoObject OldRhinoObject { get; }
        public RhinoObject NewRhinoObject { get; }
    }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        internal RhinoModifyObjectAttributesEventArgs(RhinoDoc doc, RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
        { Document = doc; RhinoObject = obj; OldAttributes = oldAttributes; NewAttributes = newAttributes; }
        public RhinoDoc Document { get; }
        public RhinoObject RhinoObject { get; }
        public ObjectAttributes OldAttributes { get; }
        public ObjectAttributes NewAttributes { get; }
    }

    internal static class Components
    {
        internal static int AddTo<T>(this List<T> list, T c) where T : ModelComponent
        {
            c.Index = list.Count;
            if (c.Id == Guid.Empty) c.Id = Guid.NewGuid();
            list.Add(c);
            return c.Index;
        }
        internal static T At<T>(this List<T> list, int index) where T : class => index >= 0 && index < list.Count ? list[index] : null;
        internal static List<T> Live<T>(this List<T> list) where T : class => list.Where(c => c != null).ToList();
        internal static T Named<T>(this List<T> list, string name) where T : ModelComponent =>
            list.FirstOrDefault(c => c != null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        internal static T WithId<T>(this List<T> list, Guid id) where T : ModelComponent => list.FirstOrDefault(c => c != null && c.Id == id);
        // Deleted components leave an empty slot, so the indexes of the others stay valid.
        internal static bool Vacate<T>(this List<T> list, T c) where T : class
        {
            int i = c == null ? -1 : list.IndexOf(c);
            if (i >= 0) list[i] = null;
            return i >= 0;
        }
    }
}
