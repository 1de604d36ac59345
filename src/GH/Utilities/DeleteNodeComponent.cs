/*
 * Runs an interactive Rhino command that deletes one vertex from a polyline contour and keeps the
 * contour's stored properties in step. SolveInstance saves the user's object snap modes, calls
 * DeleteKnot on the active document and then restores the modes. DeleteKnot asks for a polyline
 * curve that carries a Properties user string holding PolyProps JSON. It then asks for a point on
 * that curve and finds the nearest vertex. Only if that vertex lies on a straight run does it
 * rebuild the polyline without it and renumber the Nodes and Segments entries keyed by vertex
 * index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Newtonsoft.Json;
using Rhino.Collections;

namespace EvroNo.GH.Utilities
{
    public class DeleteNodeComponent : GH_Component
    {
        public DeleteNodeComponent()
          : base(
                "DeleteNode",
                "DelNode",
                "Description",
                "EvroNo",
                "Utilities"
                )
        {
        }
        

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

       

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            if (!DA.GetData(0, ref run)) { return; }
            if (!run) { return; }
            // The modes are saved before DeleteKnot overwrites them. They are set back after every
            // outcome that returns a Result, including cancel and failure.
            OsnapModes userModes = ModelAidSettings.OsnapModes;
            DeleteKnot(RhinoDoc.ActiveDoc);
            ModelAidSettings.OsnapModes = userModes;
        }
        /// <summary>
        /// Returns Success after a deletion or when the point pick ends without a point. Returns
        /// Failure when the curve is not a polyline, lacks Properties, or cannot be found. A
        /// cancelled pick returns its own command result.
        /// </summary>
        public static Result DeleteKnot(RhinoDoc doc)
        {
            const OsnapModes enabledModes
              = OsnapModes.End | OsnapModes.Near | OsnapModes.Point;

            // This overwrites the user's global object snap modes; SolveInstance restores them
            // afterwards.
            ModelAidSettings.OsnapModes = enabledModes;

            GetObject go = new GetObject();
            go.SetCommandPrompt("Выберите контур, узел которого хотите удалить.");
            go.GeometryFilter = ObjectType.Curve;
            go.SubObjectSelect = false;
            // Preselected curves are not used, and any selection is cleared before picking.
            go.EnablePreSelect(false, true);
            go.DeselectAllBeforePostSelect = true;
            go.Get();
            Result res = go.CommandResult();
            if (res != Result.Success)
                return res;


            ObjRef objref = go.Object(0);
            Curve curve = objref.Curve();
            if (curve == null)
                return Result.Failure;

            Polyline polyline;
            // Only curves that are exact polylines go on; their vertices are the nodes that can be
            // deleted.
            if(!curve.TryGetPolyline(out polyline))
                return Result.Failure;

            // The NURBS form is used only to hold the point pick on the curve.
            NurbsCurve crv = curve.ToNurbsCurve();
            if (crv == null)
                return Result.Failure;


            Guid objectId = objref.ObjectId;
            RhinoObject ro = doc.Objects.FindId(objectId);
            if (ro == null)
                return Result.Failure;


            // Node and segment data live as JSON in this user string. A curve without it has not
            // been added to the configurator and is rejected.
            string propsJson = ro.Attributes.GetUserString("Properties");
            if (string.IsNullOrEmpty(propsJson))
            {
                RhinoApp.WriteLine("Сначала добавьте контур в Конфигуратор!");
                return Result.Failure;
            }
            PolyProps props = JsonConvert.DeserializeObject<PolyProps>(propsJson);

            Dictionary<int, PPNode> nodes = props.Nodes;
            Dictionary<int, PPSegProp> segments = props.Segments;


            bool blnClosed = polyline.IsClosed;
            List<Point3d> point3ds = polyline.ToList();
            List<double> angles = GetNodeAngles(polyline);
            List<Line> lines = polyline.GetSegments().ToList();



            // A closed polyline repeats its first point at the end. Removing that copy and its
            // angle indexes point3ds and angles by unique vertex, matching the node keys. A closed
            // square goes from 5 points to 4.
            if (blnClosed)
            {
                point3ds.RemoveAt(point3ds.Count - 1);
                angles.RemoveAt(angles.Count - 1);
            }


            GetPoint getPt = new GetPoint();

            getPt.SetCommandPrompt("Укажите узел для удаления.");
            getPt.Constrain(crv, false);


            bool blnAngle = false;

            // Repeats the pick until a deletable node is chosen, a non-point result ends the loop,
            // or the command is cancelled.
            for (; ; )
            {
                GetResult rc = getPt.Get();
                if (getPt.CommandResult() != Result.Success)
                {
                    return getPt.CommandResult();
                }

                if (rc == GetResult.Point)
                {
                    double t;
                    Curve curveInDRADATO = getPt.PointOnCurve(out t);
                    Point3d clickPt = curveInDRADATO.PointAt(t);


                    // Finds the vertex nearest the clicked point. OrderBy is stable, so on a tie
                    // the lower index wins.
                    int nodeIndex = point3ds
                        .Select((point, index) => new { point, index })
                        .OrderBy(pObj => pObj.point.DistanceTo(clickPt))
                        .First().index;


                    Dictionary<int, PPNode> newnodes = new Dictionary<int, PPNode>();
                    Dictionary<int, PPSegProp> newsegments = new Dictionary<int, PPSegProp>();

                    // A vertex on a straight run has an angle of pi between its neighbours.
                    // Anything within 0.01 radians of pi counts as straight, while a right-angle
                    // corner (about 1.571) does not.
                    bool blnAngleCheck = angles[nodeIndex] < Math.PI + 0.01 && angles[nodeIndex] > Math.PI - 0.01;
                    // Node 0 of an open polyline is always allowed, whatever its angle.
                    blnAngleCheck = blnAngleCheck || (nodeIndex == 0 && !blnClosed);

                    if (blnAngleCheck)
                    {
                        RhinoApp.WriteLine("Будет удалён узел номер ...");
                        List<Point3d> pointsForModification = new List<Point3d>(point3ds);

                        pointsForModification.RemoveAt(nodeIndex);

                        // Adds the new first point again so the rebuilt polyline stays closed.
                        if (blnClosed)
                            pointsForModification.Add(pointsForModification[0]);

                        Polyline newPolyline = new Polyline(pointsForModification);

                        // Entries below nodeIndex keep their key, the entry at nodeIndex is
                        // dropped, and those above move down by one. Deleting node 2 from keys 0
                        // to 4 gives 0, 1, then old 3 as 2 and old 4 as 3.
                        foreach (var item in nodes)
                        {
                            if (item.Key < nodeIndex)
                            {
                                newnodes.Add(item.Key, item.Value);
                            }
                            else if(item.Key > nodeIndex)
                            {
                                newnodes.Add(item.Key - 1, item.Value);
                            }
                        }
                        // Segments are renumbered the same way, so the segment keyed by the
                        // deleted index is dropped.
                        foreach (var item in segments)
                        {
                            if (item.Key < nodeIndex)
                            {
                                newsegments.Add(item.Key, item.Value);
                            }
                            else if (item.Key > nodeIndex)
                            {
                                newsegments.Add(item.Key - 1, item.Value);
                            }
                        }
                        props.Nodes = newnodes;
                        props.Segments = newsegments;
                        string output = JsonConvert.SerializeObject(props);

                        // Replace keeps the object's id, so the lookup below finds the new
                        // polyline and the updated properties are written onto it.
                        doc.Objects.Replace(objref, newPolyline);

                        objectId = objref.ObjectId;
                        RhinoObject ro2 = doc.Objects.FindId(objectId);
                        Utils.SetObjectAttributeUserString(ro2, "Properties", output);
                        break;
                    }
                    else
                    {
                        // The first refusal prints one message; every later refusal in the same
                        // command prints a firmer one.
                        if (blnAngle == false)
                        {
                            RhinoApp.WriteLine("Этот узел удалить нельзя, т.к. он является угловым!");
                            blnAngle = true;
                        }
                        else
                        {
                            RhinoApp.WriteLine("Говорю же, что нельзя удалить узел на углу! Нужно выбрать другой!");
                        }

                    }
                }
                else
                {
                    // Any other pick result ends the loop, and the command reports Success without
                    // deleting anything.
                    break;
                }
            }
            return Result.Success;


        }
        /// <summary>
        /// Returns the angle at each vertex between the vectors to its previous and next points,
        /// wrapping around at both ends (past the repeated end point of a closed polyline). The
        /// result is in the range 0 to pi, so left and right turns cannot be told apart.
        /// </summary>
        static List<double> GetNodeAngles(Polyline polyline)
        {
            List<Point3d> points = polyline.ToList();
            List<double> angles = new List<double>();
            // For a closed polyline, the repeated end point is left out of the wrap-around, so
            // vertex 0's neighbours are the last unique vertex and vertex 1. The loop still visits
            // that repeated point, whose angle equals vertex 0's. For an open polyline A, B, C,
            // vertex 0's neighbours are C and B.
            int count = polyline.IsClosed ? points.Count - 1 : points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                Point3d _O = points[i];
                Point3d _X = points[(count + i - 1) % count];
                Point3d _Y = points[(i + 1) % count];
                double angle = Vector3d.VectorAngle(_X - _O, _Y - _O);
                angles.Add(angle);
            }
            return angles;
        }
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("4D8B2A43-D4C0-46EE-93F1-376918459D5B");
    }

}
