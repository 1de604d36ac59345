// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: RhinoDoc, an in-memory
// document with its tables, raising its static events when it changes as Rhino does.
// Host-side entry points (not in RhinoCommon's called members):
//   RhinoDoc.Open(path, out wasAlreadyOpen)  opens a model file (FileIO/File3dm.cs format) into a new
//                                            document, or a new empty one when the file doesn't exist;
//                                            makes it ActiveDoc and raises EndOpenDocument.
//   RhinoDoc.CreateHeadless(templatePath)    a new document (from the template when given and found);
//                                            becomes ActiveDoc if there is none; raises NewDocument.
//   doc.SaveAs(path)                         writes the model file.
//   doc.Objects.Select(id, bool), doc.Objects.UnselectAll()   the user's selection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Render;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        public static event EventHandler<DocumentEventArgs> NewDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        public static event EventHandler<UserStringChangedArgs> UserStringChanged;

        public class UserStringChangedArgs : EventArgs
        {
            internal UserStringChangedArgs(RhinoDoc doc, string key) { Document = doc; Key = key; }
            public RhinoDoc Document { get; }
            public string Key { get; }
        }

        string path;

        RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Groups = new GroupTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            Strings = new StringTable(this);
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public GroupTable Groups { get; }
        public DimStyleTable DimStyles { get; } = new DimStyleTable();
        public HatchPatternTable HatchPatterns { get; } = new HatchPatternTable();
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public RenderMaterialTable RenderMaterials { get; } = new RenderMaterialTable();
        public StringTable Strings { get; }
        public ViewTable Views { get; } = new ViewTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public static RhinoDoc Open(string path, out bool wasAlreadyOpen)
        {
            var full = Path.GetFullPath(path);
            wasAlreadyOpen = ActiveDoc != null && ActiveDoc.path == full;
            if (wasAlreadyOpen) return ActiveDoc;
            var doc = new RhinoDoc { path = full };
            // A path that is missing or not readable as a model gives a new empty document here,
            // with only a Default layer. Rhino's Open instead fails on such a file and returns
            // null.
            doc.Load(File.Exists(full) ? File3dm.Read(full) : null);
            ActiveDoc = doc;
            EndOpenDocument?.Invoke(doc, new DocumentOpenEventArgs(doc, full));
            return doc;
        }

        public static RhinoDoc CreateHeadless(string templatePath)
        {
            var doc = new RhinoDoc();
            doc.Load(templatePath != null && File.Exists(templatePath) ? File3dm.Read(templatePath) : null);
            if (ActiveDoc == null) ActiveDoc = doc;
            NewDocument?.Invoke(doc, new DocumentEventArgs(doc));
            return doc;
        }

        public bool SaveAs(string path)
        {
            var f = new File3dm();
            f.Settings.ModelAbsoluteTolerance = ModelAbsoluteTolerance;
            var rms = RenderMaterials.ToList();
            f.materials.AddRange(rms.Select((m, i) => new Material { Name = m.Name, DiffuseColor = m.Material.DiffuseColor, Index = i, Id = m.Id }));
            foreach (var l in Layers.list)
            {
                if (l != null && l.RenderMaterial != null) l.RenderMaterialIndex = rms.IndexOf(l.RenderMaterial);
                f.layers.Add(l);
            }
            f.dimStyles.AddRange(DimStyles.list);
            f.hatchPatterns.AddRange(HatchPatterns.list);
            f.groups.AddRange(Groups.list);
            f.idefs.AddRange(InstanceDefinitions.list.Select(d => d?.CopyAs<InstanceDefinitionGeometry>()));
            f.objects.AddRange(Objects.list.Select(o => new File3dmObject { Geometry = o.Geometry, Attributes = o.Attributes }));
            foreach (var kv in Strings.dict) f.strings[kv.Key] = kv.Value;
            if (!f.Write(path, 7)) return false;
            this.path = Path.GetFullPath(path);
            return true;
        }

        void Load(File3dm f)
        {
            if (f == null)
            {
                Layers.Add(new Layer { Name = "Default" });
                return;
            }
            ModelAbsoluteTolerance = f.Settings.ModelAbsoluteTolerance;
            var rms = f.materials.Select(m => m == null ? null : RenderMaterial.CreateBasicMaterial(m, this)).ToList();
            rms.ForEach(m => RenderMaterials.Add(m));
            foreach (var l in f.layers)
            {
                if (l != null && l.RenderMaterialIndex >= 0) l.RenderMaterial = rms.At(l.RenderMaterialIndex);
                Layers.list.Add(l);
            }
            if (Layers.list.All(l => l == null)) Layers.Add(new Layer { Name = "Default" });
            Layers.CurrentLayerIndex = Layers.list.FindIndex(l => l != null);
            DimStyles.list.AddRange(f.dimStyles);
            HatchPatterns.list.AddRange(f.hatchPatterns);
            Groups.list.AddRange(f.groups);
            InstanceDefinitions.list.AddRange(f.idefs.Select(d => d?.CopyAs<InstanceDefinition>()));
            var members = new HashSet<Guid>(f.idefs.Where(d => d != null).SelectMany(d => d.objectIds));
            foreach (var o in f.objects)
                Objects.list.Add(new RhinoObject(this, o.Geometry, o.Attributes) { idefMember = members.Contains(o.Id) });
            foreach (var kv in f.strings) Strings.dict[kv.Key] = kv.Value;
        }

        internal void OnSelect(bool select, RhinoObject[] objects) =>
            (select ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs(this, select, objects));
        internal void OnDeselectAll(int count) => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs(this, count));
        internal void OnReplaceRhinoObject(RhinoObject oldObject, RhinoObject newObject) =>
            ReplaceRhinoObject?.Invoke(this, new RhinoReplaceObjectEventArgs(this, oldObject, newObject));
        internal void OnModifyObjectAttributes(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes) =>
            ModifyObjectAttributes?.Invoke(this, new RhinoModifyObjectAttributesEventArgs(this, obj, oldAttributes, newAttributes));
        internal void OnUserStringChanged(string key) => UserStringChanged?.Invoke(this, new UserStringChangedArgs(this, key));
    }
}
