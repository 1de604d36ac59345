/*
 * While Run is true, starts an interactive pick on a polyline curve in the active Rhino document
 * that already carries PolyProps JSON under the "Properties" user string. The user then clicks
 * points on that curve in a loop. A click on an existing vertex sets, replaces or removes that
 * vertex's node entry. A click anywhere else inserts a knot there, replaces the curve in the
 * document, and shifts every node and segment key after the new vertex up by one. The vertex
 * parameters (ts) and the segment domains are updated after each insertion, so later clicks in the
 * same loop still map to the right indices. Options change the node type and side used for the
 * next click.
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
using System.Windows.Forms;
using Rhino.UI;

namespace EvroNo.Grasshopper.Utilities
{
    public class SetNodeTypeComponent : GH_Component
    {
        public SetNodeTypeComponent()
          : base("SetNodeType", "SetNT", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            
        }

        /// <summary>
        /// Each solve with Run true starts a new interactive pick on the active document.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            if (!DA.GetData(0, ref run)) return;
            if (!run) return;
            InsertKnot(RhinoDoc.ActiveDoc);
        }

        /// <summary>
        /// Returns Failure when the picked object is not a usable polyline, has no properties, or a
        /// knot insertion fails. It returns the pick's own result on cancel, and Success once the
        /// loop ends on any other get result.
        /// </summary>
        public static Result InsertKnot(RhinoDoc doc)
        {
            // Sets the global object snap modes to Point, End and Near, so clicks can land on
            // vertices as well as anywhere on the curve.
            ApplicationSettings.ModelAidSettings.OsnapModes = OsnapModes.Point | OsnapModes.End | OsnapModes.Near;
            GetObject go = new GetObject();
            go.SetCommandPrompt("Выберите контур, которому требуется добавить узел");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.SubObjectSelect = false;
            go.EnablePreSelect(false, true);
            go.DeselectAllBeforePostSelect = true;
            go.Get();
            Rhino.Commands.Result res = go.CommandResult();
            if (res != Rhino.Commands.Result.Success)
                return res;
            
            var objref = go.Object(0);
            Curve curve = objref.Curve();
            if (curve == null) return Rhino.Commands.Result.Failure;

            // Vertex indices come from this polyline, so the keys of Nodes and Segments refer to
            // its vertices and edges.
            if (!curve.TryGetPolyline(out Polyline polyline)) return Rhino.Commands.Result.Failure;
            // The NURBS copy is the curve that clicks are constrained to. It also receives the new
            // knots and replaces the object in the document.
            NurbsCurve nurbsCurve = curve.ToNurbsCurve();
            if(nurbsCurve == null) return Rhino.Commands.Result.Failure;
            Guid id = objref.ObjectId;
            
            RhinoObject ro = doc.Objects.FindId(id);
            if (ro == null) 
                return Rhino.Commands.Result.Failure;

            // PolyProps is read from this user string and written back after every change.
            string jsonPoly = ro.Attributes.GetUserString("Properties");


            PolyProps polyProps = new PolyProps();
            if (!string.IsNullOrEmpty(jsonPoly))
            {
                polyProps = JsonConvert.DeserializeObject<PolyProps>(jsonPoly);
            }
            else
            {
                RhinoApp.WriteLine("Сначала добавьте контур в Конфигуратор!");
                return Rhino.Commands.Result.Failure;
            }
                var nodes = polyProps.Nodes;
                var segments = polyProps.Segments;

                bool isClosed = polyline.IsClosed;

                var pts = polyline.ToList();
                // A closed polyline repeats its first point at the end. Dropping that point leaves
                // one entry per distinct vertex, so index i in pts is vertex i.
                if (isClosed)
                    pts.RemoveAt(pts.Count - 1);

                // With the domain set to [0,1], every vertex parameter in ts and every click
                // parameter falls between 0 and 1.
                curve.Domain = new Interval(0, 1);
                // t is position of support point on curve
                var ts = new List<double>();
                foreach (var point in pts)
                {
                    curve.ClosestPoint(point, out double t);
                    ts.Add(t);
                }
                // The first and last parameters are forced to the exact ends. For a closed
                // 4-vertex polyline, ts might become [0, 0.25, 0.5, 0.75] and then get 1 appended,
                // so the last segment closes back to vertex 0. An open 3-vertex polyline gives [0,
                // t1, 1].
                ts[0] = 0;
                if (isClosed)
                {
                    ts.Add(1);
                }
                else
                {
                    ts[ts.Count - 1] = 1;
                }
                
                // Domain i spans segment i, from vertex i to vertex i+1. It is used to find which
                // segment a new vertex splits.
                var domains = new List<Interval>();
                for (int i = 0; i < ts.Count - 1; i++)
                {
                    domains.Add(new Interval(ts[i], ts[i + 1]));
                }

                
                GetPoint pt = new GetPoint();
                pt.SetCommandPrompt("Поставьте узел на контуре");

#pragma warning disable CS0618
                // The toggle starts On, which matches the default type "r".
                var roundedToggle = new OptionToggle(true, "Off", "On");
                int roundOption = pt.AddOptionToggle(new LocalizeStringPair("PossiblyRounded", "ДопустимоСкругление"), ref roundedToggle);
#pragma warning restore CS0618

                var options = new string[]{"Auto", "Left", "Right"};
                int optionIndex = 0;
                // List index 0, 1 or 2 maps to side "A", "L" or "R" in the option handling below.
                int orientOption = pt.AddOptionList("Orientation", options, optionIndex);

                // False keeps every click on the curve itself.
                pt.Constrain(nurbsCurve, false);

                // A vertex with type "r" and side "A" gets no entry in Nodes. A node is built only
                // when the chosen type or side differs from these.
                var defType = "r";
                var defSide = "A";

                var type = defType;
                var side = defSide;

                for (; ; )
                {
                    // A null node means that clicking an existing vertex removes its entry,
                    // returning that vertex to the defaults.
                    PPNode node = null;
                    if (type != defType || side != defSide)
                    {
                        node = new PPNode
                        {
                            Type = type,
                            Side = side
                        };
                    }
                    var get_rc = pt.Get();
                    if (pt.CommandResult() != Rhino.Commands.Result.Success)
                        return pt.CommandResult();

                    if (get_rc == Rhino.Input.GetResult.Point)
                    {
                        double insertionPointTs;
                        // ts2 is the click's parameter on the constraint curve. It is mapped back
                        // to the [0,1] curve through ClosestPoint so it can be compared with ts.
                        var insertionPtCrv = pt.PointOnCurve(out double ts2);
                        var insertionPt3d = insertionPtCrv.PointAt(ts2);
                        curve.ClosestPoint(insertionPt3d, out insertionPointTs);
                        // On a closed curve, parameter 1 is the same point as vertex 0, so it is
                        // folded to 0.
                        if (insertionPtCrv.IsClosed)
                        {
                            if (insertionPointTs == 1)
                                insertionPointTs = 0;
                        }
                        
                        // The parameter must equal a stored vertex parameter exactly to count as
                        // an edit of that vertex.
                        if (ts.Contains(insertionPointTs))
                        {
                            var i = ts.IndexOf(insertionPointTs);
                            string radius = "rounded";
                            if(!roundedToggle.CurrentValue ) radius = "straight";
                            // The message reports the vertex index and the rounding toggle only,
                            // not the side.
                            RhinoApp.WriteLine($"Тип вершины {i} будет изменён на {radius}");

                               

                            // There are four cases. An existing entry with a node is replaced, and
                            // an existing entry without one is removed. A missing entry with a
                            // node is added, and a missing entry without one is left as it is.
                            if (nodes.ContainsKey(i))
                            {
                                if (node != null)
                                {
                                    nodes[i] = node;
                                }
                                else
                                {
                                    nodes.Remove(i);
                                }
                            }
                            else
                            {
                                if (node != null)
                                {
                                    nodes.Add(i, node);
                                }
                            }
                            polyProps.Nodes = nodes;
                            string jsonPP = JsonConvert.SerializeObject(polyProps);
                            RhinoObject obj = doc.Objects.FindId(id);
                            Utils.SetObjectAttributeUserString(obj, "Properties", jsonPP);
                        }
                        else 
                        {
                            

                            // On the degree-1 NURBS form of a polyline, a new knot adds a vertex
                            // at the clicked spot. If insertion fails, the whole command returns
                            // Failure.
                            if (insertionPtCrv != null && nurbsCurve.Knots.InsertKnot(ts2))
                            {
                                // The parameter is not in ts, so it lies strictly inside exactly
                                // one domain. That domain's index is the segment being split.
                                int index = domains.Select((d, i) => new { dom = d, index = i })
                                        .Where(o => o.dom.IncludesParameter(insertionPointTs))
                                        .First().index;
                                var newNodes = new Dictionary<int, PPNode>();
                                if (node != null)
                                {
                                    // The new vertex follows vertex index, so its node is keyed
                                    // index + 1; the loop below moves a stored node there up by one.
                                    newNodes.Add(index + 1, node);
                                }

                                var newSegs = new Dictionary<int, PPSegProp>();
                                // Example with index 2: nodes keyed {0, 2, 3} become {0, 2, 4},
                                // plus the new node at 3 if one is set. Segment 2 keeps its
                                // properties on the first half of the split. Old segment 3 moves
                                // to key 4, so the new segment 3 has no entry.
                                foreach (var nod in nodes)
                                {
                                    if (nod.Key < index + 1)
                                    {
                                        newNodes.Add(nod.Key, nod.Value);
                                    }
                                    else
                                    {
                                        newNodes.Add(nod.Key + 1, nod.Value);
                                    }
                                }

                                foreach (var seg in segments)
                                {
                                    if (seg.Key < index + 1)
                                    {
                                        newSegs.Add(seg.Key, seg.Value);
                                    }
                                    else
                                    {
                                        newSegs.Add(seg.Key + 1, seg.Value);
                                    }
                                }

                                polyProps.Nodes = newNodes;
                                polyProps.Segments = newSegs;
                                string jsonPP = JsonConvert.SerializeObject(polyProps);
                                // The object is looked up again by id after Replace, and its
                                // attributes are written on that fresh reference.
                                doc.Objects.Replace(objref, nurbsCurve);
                                RhinoObject obj = doc.Objects.FindId(id);
                                Utils.SetObjectAttributeUserString(obj, "Properties", jsonPP);

                                // Later picks in this session work on the new vertex list: the
                                // shifted nodes and segments, the new vertex's parameter, and the
                                // split segment's two domains.
                                nodes = newNodes;
                                segments = newSegs;
                                // For example, ts [0, 0.25, 0.5, 0.75, 1] with a click at 0.3 and
                                // index 1 becomes [0, 0.25, 0.3, 0.5, 0.75, 1]. Domain 1 becomes
                                // [0.25, 0.3], and [0.3, 0.5] is inserted at position 2.
                                ts.Insert(index + 1, insertionPointTs);
                                domains[index] = new Interval(ts[index], ts[index + 1]);
                                domains.Insert(index + 1, new Interval(ts[index + 1], ts[index + 2]));

                            }
                            else return Rhino.Commands.Result.Failure;
                        }
                        
                        doc.Views.Redraw();
                    }
                    else if (get_rc == Rhino.Input.GetResult.Option)
                    {
                        if (pt.OptionIndex() == roundOption)
                        {
                            // "r" when rounding is On, "s" when it is Off. The node for the next
                            // click is built from this value.
                            type = roundedToggle.CurrentValue ? "r" : "s";
                        }
                        else if (pt.OptionIndex() == orientOption)
                        {
                            optionIndex = pt.Option().CurrentListOptionIndex;
                            switch (optionIndex)
                            {
                                case 0:
                                    side = "A";
                                    break;
                                case 1:
                                    side = "L";
                                    break;
                                case 2:
                                    side = "R";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                        break;
                }
                
            
            return Rhino.Commands.Result.Success;
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            get { return new Guid("E5EC1807-B51E-4024-A0F0-EE424E0DD483"); }
        }
    }
}
