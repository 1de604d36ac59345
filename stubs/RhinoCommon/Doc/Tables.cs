// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.DocObjects.Tables,
// the in-memory tables of a RhinoDoc (objects, layers, groups, dimension styles, hatch patterns,
// block definitions, document strings, views). Changes raise the document's events as Rhino does.
// Deleted components leave an empty slot, so the indexes of the others stay valid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc;
        internal readonly List<RhinoObject> list = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }

        // Attributes are copied; the given ObjectId is kept unless empty or already taken.
        internal RhinoObject Insert(GeometryBase geometry, ObjectAttributes attributes, bool idefMember)
        {
            var a = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
            if (a.ObjectId == Guid.Empty || FindId(a.ObjectId) != null) a.ObjectId = Guid.NewGuid();
            var o = new RhinoObject(doc, geometry, a) { idefMember = idefMember };
            list.Add(o);
            return o;
        }

        /// <summary>
        /// Adding raises no event in this stub, unlike Rhino, which raises RhinoDoc.AddRhinoObject
        /// for each new object.
        /// </summary>
        Guid Add(GeometryBase geometry, ObjectAttributes attributes) => geometry == null ? Guid.Empty : Insert(geometry, attributes, false).Id;
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddHatch(Hatch hatch) => Add(hatch, null);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddRadialDimension(RadialDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            var d = doc.InstanceDefinitions.list.At(instanceDefinitionIndex);
            return d == null ? Guid.Empty : Add(new InstanceReferenceGeometry(d.Id, instanceXform), null);
        }

        public RhinoObject FindId(Guid id) => list.FirstOrDefault(o => o.Id == id);
        public RhinoObject[] FindByGroup(int groupIndex) => this.Where(o => o.Attributes.groups.Contains(groupIndex)).ToArray();

        /// <summary>
        /// The object is only dropped from the list and no event is raised, unlike Rhino, which
        /// raises RhinoDoc.DeleteRhinoObject. The quiet flag of the overloads below is ignored.
        /// </summary>
        public bool Delete(RhinoObject obj) => obj != null && list.Remove(obj);
        public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId));
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.ToList().Count(id => Delete(id, quiet));

        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
        {
            var o = FindId(objectId);
            return o != null && newAttributes != null && SetAttributes(o, newAttributes.Duplicate());
        }

        internal bool SetAttributes(RhinoObject o, ObjectAttributes a)
        {
            var old = o.committed;
            a.ObjectId = o.Id;
            o.Attributes = a;
            o.committed = a.Duplicate();
            doc.OnModifyObjectAttributes(o, old, a);
            foreach (var key in old.userStrings.Keys.Union(a.userStrings.Keys).Where(k => old.GetUserString(k) != a.GetUserString(k)).ToList())
                doc.OnUserStringChanged(key);
            return true;
        }

        public bool Replace(ObjRef objref, Curve curve) => Replace(objref?.ObjectId ?? Guid.Empty, curve);
        public bool Replace(ObjRef objref, Polyline polyline) => Replace(objref?.ObjectId ?? Guid.Empty, new PolylineCurve(polyline));

        bool Replace(Guid id, GeometryBase geometry)
        {
            int i = list.FindIndex(o => o.Id == id);
            if (i < 0 || geometry == null) return false;
            var old = list[i];
            var o = new RhinoObject(doc, geometry, old.Attributes) { selected = old.selected, committed = old.committed };
            list[i] = o;
            doc.OnReplaceRhinoObject(old, o);
            return true;
        }

        // Host-side: the selection a user would make (raises SelectObjects / DeselectObjects).
        public bool Select(Guid objectId, bool select)
        {
            var o = FindId(objectId);
            if (o == null) return false;
            if (o.selected != select) { o.selected = select; doc.OnSelect(select, new[] { o }); }
            return true;
        }

        // Host-side: clears the selection (raises DeselectAllObjects).
        public int UnselectAll()
        {
            var sel = list.Where(o => o.selected).ToList();
            sel.ForEach(o => o.selected = false);
            doc.OnDeselectAll(sel.Count);
            return sel.Count;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => list.Where(o => !o.idefMember).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : IEnumerable<Layer>
    {
        readonly RhinoDoc doc;
        internal readonly List<Layer> list = new List<Layer>();
        internal LayerTable(RhinoDoc doc) { this.doc = doc; }

        public int CurrentLayerIndex { get; set; }
        public Layer this[int index] => list.At(index);

        // Fails (-1) when a layer of that name already has the same parent.
        public int Add(Layer layer) =>
            layer == null || list.Any(l => l != null && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase) && l.ParentLayerId == layer.ParentLayerId)
                ? -1 : list.AddTo(layer);

        // The current layer cannot be deleted; objects on a deleted layer are deleted with it.
        public bool Delete(Layer layer)
        {
            // No RhinoDoc.LayerTableEvent is raised when a layer is deleted here, unlike Rhino.
            if (layer == null || layer.Index == CurrentLayerIndex || !list.Vacate(layer)) return false;
            doc.Objects.list.RemoveAll(o => !o.idefMember && o.Attributes.LayerIndex == layer.Index);
            return true;
        }

        public Layer FindId(Guid id) => list.WithId(id);
        public Layer FindIndex(int index) => list.At(index);
        public Layer FindName(string layerName) => list.Named(layerName);
        public IEnumerator<Layer> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable : IEnumerable<Group>
    {
        readonly RhinoDoc doc;
        internal readonly List<Group> list = new List<Group>();
        internal GroupTable(RhinoDoc doc) { this.doc = doc; }

        public int Add(string groupName) => groupName != null && list.Named(groupName) != null ? -1 : list.AddTo(new Group { Name = groupName });
        public Group FindName(string groupName) => list.Named(groupName);

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            var o = doc.Objects.FindId(objectId);
            if (o == null || list.At(groupIndex) == null) return false;
            foreach (var a in new[] { o.Attributes, o.committed })
                if (!a.groups.Contains(groupIndex)) a.groups.Add(groupIndex);
            return true;
        }

        public bool AddToGroup(int groupIndex, IEnumerable<Guid> objectIds) => objectIds.ToList().Count(id => AddToGroup(groupIndex, id)) > 0;

        public bool Delete(int groupIndex)
        {
            if (!list.Vacate(list.At(groupIndex))) return false;
            foreach (var o in doc.Objects.list) { o.Attributes.groups.Remove(groupIndex); o.committed.groups.Remove(groupIndex); }
            return true;
        }

        public IEnumerator<Group> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DimStyleTable : IEnumerable<DimensionStyle>
    {
        internal readonly List<DimensionStyle> list = new List<DimensionStyle>();

        public int Add(DimensionStyle dimstyle) => dimstyle == null || list.Named(dimstyle.Name) != null ? -1 : list.AddTo(dimstyle);
        public DimensionStyle FindIndex(int index) => list.At(index);
        public DimensionStyle FindName(string name) => list.Named(name);

        // The style with that id takes the settings (its id and index stay).
        public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
        {
            var old = list.WithId(dimstyleId);
            if (old == null || newSettings == null) return false;
            var s = newSettings.Duplicate();
            s.Id = old.Id; s.Index = old.Index;
            list[old.Index] = s;
            return true;
        }

        public IEnumerator<DimensionStyle> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class HatchPatternTable : IEnumerable<HatchPattern>
    {
        internal readonly List<HatchPattern> list = new List<HatchPattern>();

        public int Add(HatchPattern pattern) => pattern == null || list.Named(pattern.Name) != null ? -1 : list.AddTo(pattern);
        public HatchPattern FindName(string name) => list.Named(name);
        public IEnumerator<HatchPattern> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        readonly RhinoDoc doc;
        internal readonly List<InstanceDefinition> list = new List<InstanceDefinition>();
        internal InstanceDefinitionTable(RhinoDoc doc) { this.doc = doc; }

        // The geometry becomes block objects (found by id, not in model space); attributes pair by position.
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            // basePoint is ignored in this stub, while Rhino uses it as the base point of the
            // block definition.
            if (string.IsNullOrEmpty(name) || Find(name) != null || geometry == null) return -1;
            var d = new InstanceDefinition { Name = name, Description = description ?? "" };
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            int i = 0;
            foreach (var g in geometry)
                d.objectIds.Add(doc.Objects.Insert(g, i < atts.Count ? atts[i++] : null, true).Id);
            return list.AddTo(d);
        }

        public InstanceDefinition Find(string instanceDefinitionName) => list.Named(instanceDefinitionName);

        public void Clear()
        {
            foreach (var d in list.Live()) doc.Objects.list.RemoveAll(o => d.objectIds.Contains(o.Id));
            for (int i = 0; i < list.Count; i++) list[i] = null;
        }

        public IEnumerator<InstanceDefinition> GetEnumerator() => list.Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Document strings; a section entry is kept under the key "section\entry", as Rhino does.
    public class StringTable
    {
        readonly RhinoDoc doc;
        internal readonly Dictionary<string, string> dict = new Dictionary<string, string>();
        internal StringTable(RhinoDoc doc) { this.doc = doc; }

        public int Count => dict.Count;
        public string GetValue(string key) => key != null && dict.TryGetValue(key, out var v) ? v : null;
        public string GetValue(string section, string entry) => GetValue(section + "\\" + entry);

        // Returns the previous value; a null value deletes the key. UserStringChanged is raised on change.
        public string SetString(string key, string value)
        {
            var old = GetValue(key);
            if (value == null) dict.Remove(key); else dict[key] = value;
            if (old != value) doc.OnUserStringChanged(key);
            return old;
        }

        public string SetString(string section, string entry, string value) => SetString(section + "\\" + entry, value);
        public void Delete(string key) => SetString(key, null);
        public void Delete(string section, string entry) => SetString(section, entry, null);
    }

    // The four standard views; Top is active at the start.
    public class ViewTable : IEnumerable<RhinoView>
    {
        readonly List<RhinoView> views = new[] { "Top", "Front", "Right", "Perspective" }.Select(n => new RhinoView(n)).ToList();
        internal ViewTable() { ActiveView = views[0]; }

        public RhinoView ActiveView { get; set; }
        public RhinoView Find(string mainViewportName, bool compareCase) =>
            views.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// Redraw does nothing in this stub, unlike Rhino, which redraws the document's views.
        /// </summary>
        public void Redraw() { }
        public IEnumerator<RhinoView> GetEnumerator() => views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
