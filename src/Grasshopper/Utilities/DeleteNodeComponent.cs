/*
 * When Run is true, this component runs an interactive Rhino pick on the active document. The user
 * picks a polyline curve that carries a JSON "Properties" user string, then a point on that curve.
 * The vertex nearest the point is removed only if the polyline is straight there (its angle is
 * within 0.01 rad of π) or if it is the start of an open polyline. After the removal, the per-node
 * and per-segment property dictionaries are re-keyed to the new vertex indexes and written back
 * onto the replaced object. GetNodeAngles supplies the angle tested for each vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using EvroNo.Grasshopper.Utilities;
using Line = Rhino.Geometry.Line;
using Vector3d = Rhino.Geometry.Vector3d;
using Result = Rhino.Commands.Result;

namespace EvroNo.Grasshopper.Utilities
{
    public class DeleteNodeComponent : GH_Component
    {
        public DeleteNodeComponent()
          : base("DeleteNode", "DelNode",
              "Description",
              "EvroNo", "Utilities")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            if (!DA.GetData(0, ref run)) return;
            if (!run) return;

            // The pick runs each time the component solves with Run true.
            DeleteKnot(RhinoDoc.ActiveDoc);
        }

        public static Result DeleteKnot(RhinoDoc doc)
        {
            // Sets the global object snap modes so that picks snap to curve ends, points or the
            // nearest position on a curve.
            ModelAidSettings.OsnapModes =
                OsnapModes.End |
                OsnapModes.Near |
                OsnapModes.Point;

            var getObject = new GetObject();
            getObject.SetCommandPrompt("Выберите контур, узел которого хотите удалить.");
            getObject.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            getObject.SubObjectSelect = false;
            getObject.EnablePreSelect(false, true);
            getObject.DeselectAllBeforePostSelect = true;
            getObject.Get();


            Result rc = getObject.CommandResult();

            // Cancel, or any other non-success result from the curve pick, is passed back
            // unchanged.
            if (rc != Result.Success)
                return rc;

            Rhino.DocObjects.ObjRef objrefPolyline = getObject.Object(0);

            // Проверка, является ли выбранный объект полилинией
            Curve curve = objrefPolyline.Curve();
            if (curve == null) return Result.Failure;

            // Only curves that can be read as a polyline go on; any other curve ends the command
            // with Failure.
            if (!curve.TryGetPolyline(out var polyline)) return Result.Failure;

            NurbsCurve polyCurve = curve.ToNurbsCurve();
            if (polyCurve == null) return Result.Failure;

            var plGuid = objrefPolyline.ObjectId;
            var pl = doc.Objects.FindId(plGuid);
            if (pl == null) return Result.Failure;

            // Requires a "Properties" JSON user string on the object, else the command ends with
            // Failure; nodesDict and segmentsDict are keyed by vertex and segment index.
            string properties = pl.Attributes.GetUserString("Properties");
            if (properties == null) return Result.Failure;
            PolyProps polyProps = JsonConvert.DeserializeObject<PolyProps>(properties);
            var nodesDict = polyProps.Nodes;
            var segmentsDict = polyProps.Segments;

            bool polyIsClosed = polyline.IsClosed;

            var pPoints = polyline.ToList();
            var angles = GetNodeAngles(polyline);

            // A closed polyline repeats its first point at the end. Dropping that point and its
            // extra angle leaves one entry per distinct vertex, so the indexes match the node and
            // segment dictionaries.
            if (polyIsClosed)
            {
                pPoints.RemoveAt(pPoints.Count - 1);
                angles.RemoveAt(angles.Count - 1);
            }

            var getNode = new GetPoint();
            getNode.SetCommandPrompt("Укажите узел для удаления.");
            // The picked point is held on the curve; the loop below maps each pick to a vertex.
            getNode.Constrain(polyCurve, pickStart: false);

            // Records whether the first refusal message has been shown, so later refusals print
            // the second wording.
            bool notFirstTime = false;

            while (true)
            {
                var result = getNode.Get();

                Result res = getNode.CommandResult();
                // Cancelling the point pick returns that result and leaves the document unchanged.
                if (res != Result.Success)
                {
                    return res;
                }

                if (result == GetResult.Point)
                {
                    var pickedCurve = getNode.PointOnCurve(out double t);
                    var poOnCrv = pickedCurve.PointAt(t);
                    // The vertex nearest the picked point is chosen. On equal distances the lower
                    // index wins, because OrderBy keeps the input order.
                    var nodeIndex = pPoints
                        .Select((point, index) => (point, index))
                        .OrderBy(pObj => pObj.point.DistanceTo(poOnCrv))
                        .First()
                        .index;

                    var newNodesDict = new Dictionary<int, PPNode>();
                    var newSegmentsDict = new Dictionary<int, PPSegProp>();

                    // A vertex counts as straight when its angle lies between about 3.1316 and
                    // 3.1516 rad. A right-angle corner, at about 1.571, fails this test.
                    bool angleCond = angles[nodeIndex] < Math.PI + 0.01 && angles[nodeIndex] > Math.PI - 0.01;
                    // Node 0 of an open polyline is its start and can always be removed; on a
                    // closed contour its angle decides as for any other node.
                    bool firstPointCond = nodeIndex == 0 && !polyIsClosed;

                    if (angleCond || firstPointCond)
                    {
                        RhinoApp.WriteLine("Будет удалён узел номер ...");

                        var newPPoints = new List<Point3d>(pPoints);
                        newPPoints.RemoveAt(nodeIndex);
                        // Re-adding the new first point closes the polyline again. If vertex 0 was
                        // removed, that point is the old vertex 1.
                        if (polyIsClosed)
                            newPPoints.Add(newPPoints[0]);

                        var newPolyline = new Polyline(newPPoints);

                        // Keys below the removed index stay as they are, the removed key is
                        // dropped, and higher keys shift down by one. For example, removing node 2
                        // from keys 0–4 leaves keys 0, 1, 2 (was 3) and 3 (was 4).
                        foreach (var pair in nodesDict)
                        {
                            if (pair.Key < nodeIndex)
                            {
                                newNodesDict.Add(pair.Key, pair.Value);
                            }
                            else if (pair.Key > nodeIndex)
                            {
                                newNodesDict.Add(pair.Key - 1, pair.Value);
                            }
                        }

                        // Segments follow the same rule, so the segment whose index equals the
                        // removed node is discarded.
                        foreach (var pair in segmentsDict)
                        {
                            if (pair.Key < nodeIndex)
                            {
                                newSegmentsDict.Add(pair.Key, pair.Value);
                            }
                            else if (pair.Key > nodeIndex)
                            {
                                newSegmentsDict.Add(pair.Key - 1, pair.Value);
                            }
                        }

                        polyProps.Nodes = newNodesDict;
                        polyProps.Segments = newSegmentsDict;
                        var json = JsonConvert.SerializeObject(polyProps);

                        // Replace keeps the object's id, so looking it up again by the same id
                        // finds the new geometry, and the updated JSON is written onto it.
                        doc.Objects.Replace(objrefPolyline, newPolyline);
                        var plGuid2 = objrefPolyline.ObjectId;
                        var plObject2 = doc.Objects.FindId(plGuid2);

                        Utils.SetObjectAttributeUserString(plObject2, "Properties", json);
                        break;
                    }
                    else
                    {
                        if (!notFirstTime)
                        {
                            RhinoApp.WriteLine("Этот узел удалить нельзя, т.к. он является угловым!");
                            notFirstTime = true;
                        }
                        else
                        {
                            RhinoApp.WriteLine("Говорю же, что нельзя удалить узел на углу! Нужно выбрать другой!");
                        }
                        // Picking a corner does not end the command; the user is asked for another
                        // point.
                        continue;
                    }
                }
                else
                {
                    // Any non-point result that still reports success ends the loop without
                    // changing the document.
                    break;
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Returns, per vertex, the angle between the vectors to its previous and next vertices,
        /// wrapping around at both ends (past the repeated last point of a closed polyline);
        /// results lie in 0..π radians.
        /// </summary>
        private static List<double> GetNodeAngles(Polyline polyline)
        {
            List<Point3d> points = polyline.ToList();
            List<double> angles = new List<double>();
            // For a closed polyline, the modulus counts distinct vertices, so the trailing copy of
            // vertex 0 gets the same neighbours and angle as vertex 0. For an open polyline, the
            // first and last vertices take each other as a neighbour.
            int count = polyline.IsClosed ? points.Count - 1 : points.Count;

            for (int i = 0; i < points.Count; i++)
            {
                Point3d currentPoint = points[i];
                Point3d previousPoint = points[(count + i - 1) % count];
                Point3d nextPoint = points[(i + 1) % count];

                // For example, for the open polyline (0,0),(1,0),(2,0),(2,1), vertex 1 gives π
                // (straight) and vertex 2 gives π/2.
                double angle = Vector3d.VectorAngle(previousPoint - currentPoint, nextPoint - currentPoint); // радианы
                angles.Add(angle);
            }

            return angles;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("4D8B2A43-D4C0-46EE-93F1-376918459D5B"); }
        }
    }
}
