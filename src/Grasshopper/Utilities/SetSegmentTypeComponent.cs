/*
 * While Run is true, asks the user to pick curves or single polyline segments, then updates the
 * segment entries in each picked object's PolyProps JSON, stored under "Properties". Picks are
 * grouped per object, and each object's JSON is read, changed and written back once. A non-Panels
 * type writes its type string onto each picked segment. Panels resets picked segments to their
 * materials only, or removes entries that have no materials. The global selection filter is saved,
 * limited to curves during the pick, and restored on both exit paths after it was saved. Success
 * is set to true once every object is processed.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Drawing.Imaging;
using EvroNo.Kernel.Segments;

namespace EvroNo.Grasshopper.Utilities
{
    public class SetSegmentTypeComponent : GH_Component
    {
        public SetSegmentTypeComponent()
          : base("SetSegmentType", "SetType", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Type", "T", "0 - Panels, 1 - Door, 2 - Closet, 3 - Glass", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "S", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int type = 0;
            bool run = false;
            if (!DA.GetData(1, ref run)) return;
            if (!run) return;
            if (!DA.GetData(0, ref type)) return;

            // The integer input is cast directly to SegmentType, and SegmentType.None stops the
            // solve.
            var st = (SegmentType)type;
            if (st == SegmentType.None) return;

            // This saved state is restored on the "nothing selected" path and after the update
            // loop.
            var filter = ApplicationSettings.SelectionFilterSettings.GetCurrentState();
            ApplicationSettings.SelectionFilterSettings.GlobalGeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            
            Result res = GetManyObject($"Выберите сегменты для назначения типа {st}. Для выбора сегмента полилинии зажмите Ctrl+Shift.", 
                true, Rhino.DocObjects.ObjectType.Curve, out ObjRef[] rhObjects);
            if(res != Result.Success || rhObjects == null)
            {
                RhinoApp.WriteLine("Ничего не выбрано");
                ApplicationSettings.SelectionFilterSettings.UpdateFromState(filter);
                return;
            }
            // The result maps each object id to the sub-object indices picked on it, and a
            // whole-curve pick has index -1. For example, segments 0 and 2 of one polyline plus a
            // whole second curve give {A: [0, 2], B: [-1]}.
            var objs = rhObjects.GroupBy(rO => rO.ObjectId).ToDictionary(g => g.Key, g => g.Select(i => i.GeometryComponentIndex.Index).ToList());

            foreach(var ids in objs)
            {
                var ro = RhinoDoc.ActiveDoc.Objects.FindId(ids.Key);
                // A curve that was never added to the configurator has no "Properties" and is
                // skipped; FindId is not checked for null.
                var json = ro.Attributes.GetUserString("Properties");
                if (json == null)
                {
                    RhinoApp.WriteLine("Сначала добавьте контур в Конфигуратор!");
                    continue;
                }
                var polyProps = JsonConvert.DeserializeObject<PolyProps>(json);
                var pps = polyProps.Segments;
                if (!(ro.Geometry is Curve curve))
                {
                    RhinoApp.WriteLine("Один из выбранных объектов не является кривой.");
                    continue;
                }

                foreach(var id in ids.Value)
                {
                    // Index -1 means the whole curve was picked. With Panels, every segment entry
                    // is reset; with other types nothing changes. Either way, break ends this
                    // object's list.
                    if (id == -1)
                    {
                        if(st == SegmentType.Panels)
                        {
                            // The keys are copied first so the dictionary can be changed inside
                            // the loop.
                            var keys = new List<int>(pps.Keys);
                            foreach(var i in keys)
                            {
                                var pp = pps[i];
                                var materials = pp.Materials;
                                if(materials == null || materials.Count == 0)
                                {
                                    pps.Remove(i);
                                }
                                else
                                {
                                    pps[i] = new PPSegProp { Materials = materials};
                                }
                            }
                        }
                        break;
                    }
                    // Any type other than Panels sets the Type string on the segment's entry,
                    // creating the entry if it is missing.
                    if (st != SegmentType.Panels)
                    {
                        var type_str = GetType(st);
                        if(pps.ContainsKey(id))
                        {
                            var pp = pps[id];
                            pp.Type = type_str;
                            pps[id] = pp;
                        }
                        else
                        {
                            var pp = new PPSegProp
                            {
                                Type = type_str
                            };
                            pps.Add(id, pp);
                        }
                    }
                    else
                    {
                        // With Panels, a segment that has no entry is already a plain panel. An
                        // existing entry is replaced by one that carries only its Materials, so
                        // Type and any other fields go back to their defaults.
                        if (!pps.ContainsKey(id))
                            continue;
                        var pp = pps[id];
                        var materials = pp.Materials;
                        if (materials == null || materials.Count == 0)
                        {
                            pps.Remove(id);
                        }
                        else
                        {
                            pps[id] = new PPSegProp{ Materials = materials};
                        }
                    }
                }

                polyProps.Segments = pps;
                var jsonPP = JsonConvert.SerializeObject(polyProps);

                SetObjectAttributeUserString(ro, "Properties", jsonPP);
               
            }
            ApplicationSettings.SelectionFilterSettings.UpdateFromState(filter);
            DA.SetData(0, true);
        }

        /// <summary>
        /// Works on a duplicate of the attributes and commits it through ModifyAttributes with
        /// quiet set to true. Returns false when the object or its document is null, or when
        /// setting the string fails.
        /// </summary>
        public static bool SetObjectAttributeUserString(RhinoObject obj, string key, string value)
        {
            bool rc = false;
            if (obj != null && obj.Document != null)
            {
                var atts = obj.Attributes.Duplicate();
                if (atts.SetUserString(key, value))
                    rc = obj.Document.Objects.ModifyAttributes(obj.Id, atts, true);
            }
            return rc;
        }
        /// <summary>
        /// Picks one to five objects one at a time, with sub-object selection on. rhObjects stays
        /// null unless the result is Success and at least one object was picked.
        /// </summary>
        public static Result GetManyObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;

            GetObject go = new GetObject();
            go.SetCommandPrompt(prompt);

            go.AcceptNothing(acceptNothing);
            go.GeometryFilter = filter;
            go.OneByOnePostSelect = true;
            go.SubObjectSelect = true; 
            go.GetMultiple(1, 5); 

            Rhino.Commands.Result rc = go.CommandResult();
            if (rc == Rhino.Commands.Result.Success && go.ObjectCount > 0)
                rhObjects = go.Objects();
            go.Dispose();
            return rc;
        }

        /// <summary>
        /// None and Panels both map to "panel", and any other unlisted value maps to an empty
        /// string.
        /// </summary>
        public static string GetType(SegmentType type)
        {
            switch (type)
            {
                case SegmentType.None:
                    return "panel";
                case SegmentType.Panels:
                    return "panel";
                case SegmentType.Door:
                    return "door";
                case SegmentType.Closet:
                    return "closet";
                case SegmentType.Glass:
                    return "glass";
                default:
                    return "";
            }
        }
        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            get { return new Guid("B94C32A6-C720-4FB7-8C6B-F1DE66F582FC"); }
        }
    }
}
