/*
 * Collects a list of Elevation objects and selected panel names from the inputs, then draws them
 * in the Rhino viewport as wireframes. The elevations are stacked along Y, each one 500 units
 * above the top of the one before it. SolveInstance only fills the shared Elevations and
 * SelectedPanels lists. ClippingBox and DrawViewportWires read those lists later, and both must
 * apply the same stacking offset so that the box encloses what is drawn. ClearData empties all
 * four lists before Grasshopper solves again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace EvroNo.Grasshopper.Preview
{
    public class ElevationPreviewComponent : GH_Component
    {
        /// <summary>
        /// Filled by SolveInstance and read by both preview overrides. The order of the list sets
        /// each elevation's place in the Y stack.
        /// </summary>
        public List<Elevation> Elevations { get; set; } = new List<Elevation>();
        public List<string> SelectedPanels { get; set; } = new List<string>();
        public List<Curve> Seams { get; set; } = new List<Curve>();
        public List<KeyValuePair<string, Plane>> Axis { get; set; } = new List<KeyValuePair<string, Plane>>();

        public ElevationPreviewComponent() : base("ElevationPreview", "EP", "Description", "EvroNo", "Display") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ElevationParameter(), "Elevations", "Es", "", GH_ParamAccess.list);
            pManager.AddTextParameter("Selected", "S", "Selected Panels", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Bake", "B", "", GH_ParamAccess.item, false);

            // Index 1 is Selected and index 2 is Bake. Only Elevations is required, and the solve
            // stops at the GetDataList call below when it yields nothing.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        public override void ClearData()
        {
            Elevations.Clear();
            SelectedPanels.Clear();
            Seams.Clear();
            Axis.Clear();
            base.ClearData();
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The lists are emptied only on the first iteration of a solution, not on every call.
            if (DA.Iteration == 0)
            {
                Elevations.Clear();
                SelectedPanels.Clear();
            }
            if (!DA.GetDataList(0, Elevations)) return;
            DA.GetDataList(1, SelectedPanels);
            bool bake = false;
            DA.GetData(2, ref bake);

            if (!bake) return; 
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            get { return new Guid("8D0FDFF5-809E-479D-938E-EC5AB0AA6B69"); }
        }
        public override BoundingBox ClippingBox
        {
            get
            {
                
                // The box starts unset, so the first Union takes the first elevation's box as its
                // start.
                BoundingBox bb = BoundingBox.Unset;
                double panelOffsetY = 0;

                // Each elevation is shifted along Y as DrawViewportWires draws it, and the box
                // takes in the dimensions 20 units below the cells.
                foreach(var elevation in Elevations)
                {
                    bb.Union(elevation.GetBoundingBox(Transform.Translation(Vector3d.YAxis * panelOffsetY)));
                    // For example, heights of 1000 and 800 give offsets 0 and 1500; a third
                    // elevation would sit at 2800.
                    panelOffsetY += elevation.Height + 500;
                }
                // This margin equals dimOffset in DrawViewportWires, so the two values must change
                // together.
                bb.Inflate(20);
                return bb;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            double panelOffsetY = 0; 
            // The part after the first space of each selected entry is taken; an entry without a
            // space gives null.
            var closedSeams = SelectedPanels.Select(i => i.Split(' ').ElementAtOrDefault(1)).ToList(); 
                
            for (int eI = 0; eI < Elevations.Count; eI++)
            {
                var elevation = Elevations[eI];
                // This offset must match the one in ClippingBox, or the drawn cells fall outside
                // the clipping box.
                var offset = Transform.Translation(Vector3d.YAxis * panelOffsetY); 
                
                foreach(var cell in elevation.Cells)
                {
                    var panelRect = cell.Boundary;
                    panelRect.Transform(offset);
                    var panelPolyline = panelRect.ToPolyline().ToPolylineCurve();
                
                    var panelHatch = Hatch.Create(panelPolyline, 0, 0, 1, 0.01);

                    var color = cell.GetCellColor();
                    var plane = panelRect.Plane;
                    plane.Origin = panelRect.Corner(0);

                    var panelWidth = panelRect.Width;
                    double dimOffset = 20;

                    var dimension = new LinearDimension(plane, new Point2d(0, 0), new Point2d(panelWidth, 0), new Point2d(0, -dimOffset));

                    // The label plane takes the same offset so the ID stays on its cell; the text
                    // height is 35.
                    var panelTextIdPlane = cell.GetTextIdPlane();
                    panelTextIdPlane.Transform(offset);
                    Rhino.Display.Text3d panelText_3d = new Rhino.Display.Text3d(cell.ID, panelTextIdPlane, 35)
                    {
                        FontFace = "Arial",
                        HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center,
                        VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Middle
                    };
                    // A drawing failure is reported as an error message on the component, and the
                    // loop goes on to the next cell.
                    try{
                        args.Display.DrawCurve(panelPolyline, Color.Red, 3);
                        args.Display.Draw3dText(panelText_3d, Color.Black);
                        args.Display.DrawAnnotation(dimension, Color.Black);
                    }
                    catch(Exception e)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                    }
                }
                // This step must stay identical to the one in ClippingBox.
                panelOffsetY += elevation.Height + 500; 
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            
        }
    }
}
