// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.FileIO.File3dm, an
// in-memory model that is read and written as a plain JSON text file (the .3dm name is kept). The
// model files opened and saved by RhinoDoc.Open/SaveAs use the same format.
//
// Format (one JSON object, written indented by Newtonsoft.Json with TypeNameHandling.Auto):
//   "Settings":            { "ModelAbsoluteTolerance": 0.001 }
//   "Layers":              [ { "Name", "Id", "Index", "Color": "255, 0, 0" | "Red", "ParentLayerId", "RenderMaterialIndex" } ]
//   "Materials":           [ { "Name", "Id", "Index", "DiffuseColor" } ]
//   "DimStyles":           [ { "Name", "Id", "Index", "DimensionScale", "TextHeight", ... } ]
//   "HatchPatterns":       [ { "Name", "Id", "Index" } ]
//   "Groups":              [ { "Name", "Id", "Index" } ]
//   "InstanceDefinitions": [ { "Name", "Id", "Index", "Description", "ObjectIds": [ object ids ] } ]
//   "Objects":             [ { "Geometry": { "$type": "Rhino.Geometry.PolylineCurve, RhinoCommon", ... },
//                              "Attributes": { "ObjectId", "Name", "LayerIndex", "ColorSource", "MaterialSource",
//                                              "DisplayOrder", "UserStrings": { key: value }, "Groups": [ group indexes ] } } ]
//   "Strings":             { key: value }   (document strings; a section entry's key is "section\\entry")
// Objects listed in an instance definition's ObjectIds are that block's geometry; the others are in
// model space. A table entry may be null (a deleted component keeps its index). On reading, a missing
// Index is the position in its list and a missing Id or ObjectId is made up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    [JsonObject(MemberSerialization.OptIn)]
    public class File3dm : IDisposable
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        [JsonProperty("Settings")] File3dmSettings settings = new File3dmSettings();
        [JsonProperty("Layers")] internal List<Layer> layers = new List<Layer>();
        [JsonProperty("Materials")] internal List<Material> materials = new List<Material>();
        [JsonProperty("DimStyles")] internal List<DimensionStyle> dimStyles = new List<DimensionStyle>();
        [JsonProperty("HatchPatterns")] internal List<HatchPattern> hatchPatterns = new List<HatchPattern>();
        [JsonProperty("Groups")] internal List<Group> groups = new List<Group>();
        [JsonProperty("InstanceDefinitions")] internal List<InstanceDefinitionGeometry> idefs = new List<InstanceDefinitionGeometry>();
        [JsonProperty("Objects")] internal List<File3dmObject> objects = new List<File3dmObject>();
        [JsonProperty("Strings")] internal Dictionary<string, string> strings = new Dictionary<string, string>();

        public File3dmSettings Settings => settings;
        public File3dmObjectTable Objects => new File3dmObjectTable(this);
        public File3dmLayerTable AllLayers => new File3dmLayerTable(layers);
        public File3dmMaterialTable AllMaterials => new File3dmMaterialTable(materials);
        public File3dmDimStyleTable AllDimStyles => new File3dmDimStyleTable(dimStyles);
        public File3dmHatchPatternTable AllHatchPatterns => new File3dmHatchPatternTable(hatchPatterns);
        public File3dmInstanceDefinitionTable AllInstanceDefinitions => new File3dmInstanceDefinitionTable(this);

        // Null when the file is missing or not a model file.
        public static File3dm Read(string path)
        {
            if (!File.Exists(path)) return null;
            File3dm f;
            try { f = JsonConvert.DeserializeObject<File3dm>(File.ReadAllText(path), Json); }
            catch (JsonException) { return null; }
            if (f == null) return null;
            f.Normalize(f.layers); f.Normalize(f.materials); f.Normalize(f.dimStyles);
            f.Normalize(f.hatchPatterns); f.Normalize(f.groups); f.Normalize(f.idefs);
            f.objects.RemoveAll(o => o == null);
            foreach (var o in f.objects)
            {
                if (o.Attributes == null) o.Attributes = new ObjectAttributes();
                if (o.Id == Guid.Empty) o.Id = Guid.NewGuid();
            }
            return f;
        }

        void Normalize<T>(List<T> list) where T : ModelComponent
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null) { list[i].Index = i; if (list[i].Id == Guid.Empty) list[i].Id = Guid.NewGuid(); }
        }

        // As in Rhino, a file that can't be written gives false.
        public bool Write(string path, int version)
        {
            try { File.WriteAllText(path, JsonConvert.SerializeObject(this, Json)); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
            return true;
        }

        public void Dispose() { }
    }

    public class File3dmSettings
    {
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class File3dmObject : ModelComponent
    {
        [JsonProperty] public GeometryBase Geometry { get; internal set; }
        [JsonProperty] public ObjectAttributes Attributes { get; internal set; }
        public override Guid Id { get => Attributes.ObjectId; set => Attributes.ObjectId = value; }
        public override ModelComponentType ComponentType => ModelComponentType.ModelGeometry;
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        readonly File3dm file;
        internal File3dmObjectTable(File3dm file) { this.file = file; }

        // Attributes are copied and the object gets a new id unless the given one is free.
        internal Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            var a = attributes?.Duplicate() ?? new ObjectAttributes();
            if (a.ObjectId == Guid.Empty || FindId(a.ObjectId) != null) a.ObjectId = Guid.NewGuid();
            file.objects.Add(new File3dmObject { Geometry = geometry, Attributes = a });
            return a.ObjectId;
        }

        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddRadialDimension(RadialDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            var d = file.idefs.At(instanceDefinitionIndex);
            return d == null ? Guid.Empty : Add(new InstanceReferenceGeometry(d.Id, instanceXform), null);
        }

        public Guid AddText(string text, Plane plane, double height, string fontName, bool bold, bool italic, TextJustification justification, ObjectAttributes attributes) =>
            Add(new File3dmText { PlainText = text, Plane = plane, TextHeight = height, Font = fontName, Justification = justification }, attributes);

        public File3dmObject FindId(Guid id) => file.objects.FirstOrDefault(o => o.Id == id);
        public IEnumerator<File3dmObject> GetEnumerator() => file.objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The geometry of a text object added by AddText (Rhino makes a TextEntity there).
    internal sealed class File3dmText : AnnotationBase
    {
        public string Font;
        public TextJustification Justification;
        protected override IEnumerable<Point3d> Points3d() => new[] { Plane.Origin };
    }

    public abstract class File3dmCommonComponentTable<T> : IEnumerable<T> where T : ModelComponent
    {
        internal readonly List<T> list;
        internal File3dmCommonComponentTable(List<T> list) { this.list = list; }

        public int Count => list.Count;
        public int Add(T item) => list.AddTo(item);
        public bool Delete(T item) => list.Vacate(item);
        public T FindId(Guid id) => list.WithId(id);
        public T FindIndex(int index) => list.At(index);
        public IEnumerator<T> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmLayerTable : File3dmCommonComponentTable<Layer>
    {
        internal File3dmLayerTable(List<Layer> list) : base(list) { }
        public Layer FindName(string name, Guid parentId) =>
            list.FirstOrDefault(l => l != null && l.ParentLayerId == parentId && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class File3dmMaterialTable : File3dmCommonComponentTable<Material>
    {
        internal File3dmMaterialTable(List<Material> list) : base(list) { }
    }

    public class File3dmDimStyleTable : File3dmCommonComponentTable<DimensionStyle>
    {
        internal File3dmDimStyleTable(List<DimensionStyle> list) : base(list) { }
        public DimensionStyle FindName(string name) => list.Named(name);
    }

    public class File3dmHatchPatternTable : File3dmCommonComponentTable<HatchPattern>
    {
        internal File3dmHatchPatternTable(List<HatchPattern> list) : base(list) { }
        public HatchPattern FindName(string name) => list.Named(name);
    }

    public class File3dmInstanceDefinitionTable : File3dmCommonComponentTable<InstanceDefinitionGeometry>
    {
        readonly File3dm file;
        internal File3dmInstanceDefinitionTable(File3dm file) : base(file.idefs) { this.file = file; }

        public InstanceDefinitionGeometry FindName(string name) => list.Named(name);

        // The geometry becomes objects of the model listed in the definition; attributes pair by position.
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || FindName(name) != null || geometry == null) return -1;
            var d = new InstanceDefinitionGeometry { Name = name, Description = description ?? "" };
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            var objects = file.Objects;
            int i = 0;
            foreach (var g in geometry)
                d.objectIds.Add(objects.Add(g, i < atts.Count ? atts[i++] : null));
            return list.AddTo(d);
        }
    }
}
