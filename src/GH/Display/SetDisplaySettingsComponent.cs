/*
 * A Grasshopper component that, when Run is true, sets up the Rhino Perspective viewport. It makes
 * that view active and maximized, installs a red construction grid on world XY, zooms to a fixed
 * box, and edits the Rendered display mode before assigning it to the view. Inputs are read first,
 * and the solve returns early if Run or the guid list cannot be read. The guid strings are
 * resolved against the active document's objects, and their bounding boxes are merged. It
 * registers no outputs, so every effect lands on the document's views and display modes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;

using Newtonsoft.Json;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;


namespace EvroNo.GH.Display
{
    public class SetDisplaySettingsComponent : GH_Component
    {
        public SetDisplaySettingsComponent() : base("SetDisplaySettings", "SetDS", "Description", "EvroNo", "Display") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("GeometryGuids", "G", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            // Run is read before the list, and a missing Run value ends the solve without touching
            // anything.
            if (!DA.GetData(1, ref run)) return;

            List<string> guids = new List<string>();

            if (!DA.GetDataList(0, guids)) return;

            var doc = RhinoDoc.ActiveDoc;

            BoundingBox boundingBox = BoundingBox.Unset;

            // Null entries are dropped first. If nothing is left, a default box from
            // (-1500,-1500,0) to (1500,1500,3000) is used instead of object bounds.
            guids = guids.Where(g => g != null).ToList();

            if (guids.Count == 0)
            {
                boundingBox = new BoundingBox(new Point3d(-1500, -1500, 0), new Point3d(1500, 1500, 3000));
            }
            else {
                for (int i = 0; i < guids.Count; i++)
                {
                    var guid = guids[i];
                    if (guid != null)
                    {
                        // Guid.Parse throws a FormatException on text that is not a guid, which
                        // aborts the solve. Guids with no matching object are skipped.
                        var parsedGuid = Guid.Parse(guid);
                        RhinoObject obj = doc.Objects.FindId(parsedGuid);
                        if (obj != null)
                        {
                            // While the accumulated box has zero volume it is replaced rather than
                            // unioned, so the first found object's box seeds the accumulation.
                            if (boundingBox.Volume == 0)
                            {
                                boundingBox = obj.Geometry.GetBoundingBox(false);
                            }
                            else {
                                boundingBox.Union(obj.Geometry.GetBoundingBox(false));
                            }
                        }
                    }
                }
                foreach (var guid in guids)
                {
                    if (guid != null)
                    {
                        var parsedGuid = Guid.Parse(guid);
                        RhinoObject obj = doc.Objects.FindId(parsedGuid);
                        if (obj != null)
                        {
                            boundingBox.Union(obj.Geometry.GetBoundingBox(false));
                        }
                    }
                }
            }

            // The box work above runs even when Run is false. Viewport changes happen only after
            // this check passes.
            if (!run) return;

            // The grid has 100 lines spaced 100 units apart, with every 10th line thick and all
            // lines red. It is not depth buffered.
            ConstructionPlane concPlane = new ConstructionPlane()
            {
                Name = "WPSC",
                Plane = Plane.WorldXY,
                GridSpacing = 100.0,
                GridLineCount = 100,
                DepthBuffered = false,
                ThickLineColor = Color.Red,
                ThinLineColor = Color.Red,
                GridXColor = Color.Red,
                GridYColor = Color.Red,
                ThickLineFrequency = 10,
            };

            // The view is looked up by its name "Perspective" with exact case, and then made the
            // active view so the following lines act on it.
            var perspectiveView = RhinoDoc.ActiveDoc.Views.Find("Perspective", true);
            RhinoDoc.ActiveDoc.Views.ActiveView = perspectiveView;
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.SetConstructionPlane(concPlane);
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionGridVisible = true;
            RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionAxesVisible = true;
            RhinoDoc.ActiveDoc.Views.ActiveView.Maximized = true;
            {
                // The zoom target is a fixed 10000 x 10000 x 2500 box over the origin and does not
                // depend on the input objects.
                BoundingBox zoomBox = new BoundingBox(new Point3d(-5000, -5000, 0), new Point3d(5000, 5000, 2500));
                RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(zoomBox);

                DisplayModeDescription.GetDisplayModes();
                // FindByName returns null when no mode is named "Rendered", and the attribute
                // edits on the next lines would then throw.
                DisplayModeDescription curDisplayMode = DisplayModeDescription.FindByName("Rendered");
                curDisplayMode.DisplayAttributes.ViewSpecificAttributes.DrawGrid = true;
                curDisplayMode.DisplayAttributes.ViewSpecificAttributes.DrawGridAxes = true;
                curDisplayMode.DisplayAttributes.MeshSpecificAttributes.MeshWireThickness = 0;
                curDisplayMode.DisplayAttributes.MeshSpecificAttributes.ShowMeshWires = false;
                // SolidColor fill paints the background with the single colour set below.
                curDisplayMode.DisplayAttributes.FillMode = DisplayPipelineAttributes.FrameBufferFillMode.SolidColor;

                curDisplayMode.DisplayAttributes.SetFill(Color.Gray);

                // The edits are written back to the shared display mode. Every viewport that uses
                // Rendered therefore gets the grey solid background, the grid and the hidden mesh
                // wires.
                DisplayModeDescription.UpdateDisplayMode(curDisplayMode);

                doc.Views.Redraw();
                // The edited mode is assigned to the active viewport after the redraw call.
                doc.Views.ActiveView.ActiveViewport.DisplayMode = curDisplayMode;
                ConstructionPlane plane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetConstructionPlane();
            }

        }

        protected override Bitmap Icon => null;

        /// <summary>
        /// Grasshopper finds this component in saved definitions by this fixed guid, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0CADC542-BD62-41B3-84D9-13390D8DC11D");
    }
}
