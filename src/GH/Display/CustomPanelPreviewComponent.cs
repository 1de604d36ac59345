/*
 * Draws panels in the Rhino viewport as shaded meshes, with black edge lines, black hole circles
 * and black 3D labels showing each panel's ID and material name. BeforeSolveInstance resets the
 * shared lists and box. SolveInstance then fills them from the connected panels and the colour
 * input, and the draw overrides read them on every redraw. Meshes are drawn by DrawViewportMeshes,
 * while labels, edges and circles are drawn by DrawViewportWires. The component has no outputs.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroNo.GH.Display
{
    public class CustomPanelPreviewComponent : GH_CustomPreviewComponent
    {
        /// <summary>
        /// One item per non-null panel, holding its mesh and the shared display material; both draw
        /// methods read this list.
        /// </summary>
        List<GH_CustomPreviewItem> _previewItems;
        private BoundingBox _boundingBox;
        List<DisplayMaterial> _mats;
        /// <summary>
        /// Label text paired with the plane it is drawn on, one pair per non-null panel.
        /// </summary>
        List<KeyValuePair<string, Plane>> texts;

        /// <summary>
        /// Hole outlines of every panel, drawn as black circles in DrawViewportWires.
        /// </summary>
        List<Circle> circles;

        public CustomPanelPreviewComponent()
        {
            #region Standart
            this.Name = "CustomPanelPreview";
            this.NickName = "CPP";
            this.Description = "Display Panel";
            this.Category = "EvroNo";
            this.SubCategory = "Display";
            #endregion
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "C", "", GH_ParamAccess.item, System.Drawing.Color.White);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Panel> panels = new List<Panel>();
            // Without panel data the mesh items are emptied, so DrawViewportMeshes returns early,
            // and a warning is shown instead.
            if (!DA.GetDataList(0, panels))
            {
                _previewItems = new List<GH_CustomPreviewItem>();
                this.ClearData();
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Подключите панели для отображения!");
                return;
            }

            // Ivory is used only if the colour input yields nothing; the input itself defaults to
            // white.
            System.Drawing.Color color = System.Drawing.Color.Ivory;
            DA.GetData(1, ref color);
            // One opaque, one-sided material built from the input colour is shared by every panel
            // of this solution.
            DisplayMaterial matBase = new DisplayMaterial(color);
            matBase.Transparency = 0;
            matBase.IsTwoSided = false;


            _previewItems = new List<GH_CustomPreviewItem>();
            _boundingBox = BoundingBox.Empty;


            foreach (var panel in panels)
            {
                if (panel != null)
                {
                    // The label fits on one line when the centre plane fits the content, and is
                    // split over two lines otherwise. For example, ID "P1" with material "A" gives
                    // "P1 (A)", or "P1" above "(A)".
                    Plane plane = panel.GetSurfaceCenterPlane(out bool fitToContent);
                    string textPanel = string.Empty;
                    if (fitToContent)
                    {
                        textPanel = panel.ID + " (" + panel.Material.Name + ")";
                    }
                    else
                    {
                        textPanel = panel.ID + "\n" + "(" + panel.Material.Name + ")";
                    }

                    texts.Add(new KeyValuePair<string, Plane>(textPanel, plane));

                    // Each hole comes as a key/value pair and becomes one circle; the holes of all
                    // panels collect in the same list.
                    circles.AddRange(panel.GetAllHoles().Select(p => new Circle(p.Key, p.Value)).ToList());



                    // Each panel gets its own GH_Material wrapper around the same base material,
                    // so its Diffuse is the input colour.
                    GH_Material ghMat = new GH_Material(matBase);

                    // The box is accumulated here and reported as the clipping box.
                    _boundingBox.Union(panel.Mesh.GetBoundingBox(false));
                    _previewItems.Add(new GH_CustomPreviewItem()
                    {
                        Geometry = new GH_Mesh(panel.Mesh),
                        Shader = ghMat.Value,
                        Colour = ghMat.Value.Diffuse,
                        Material = ghMat
                    });
                }
            }
        }

        /// <summary>
        /// Runs before the solutions and clears state left from the previous run, including the
        /// labels and circles, which SolveInstance only appends to.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _boundingBox = BoundingBox.Empty;
            _mats = new List<DisplayMaterial>();
            _previewItems = new List<GH_CustomPreviewItem>();

            texts = new List<KeyValuePair<string, Plane>>();

            circles = new List<Circle>();
        }

        protected override void AfterSolveInstance()
        {
        }

        public override BoundingBox ClippingBox => _boundingBox;

        public override void AppendRenderGeometry(GH_RenderArgs args)
        {
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // A selected component draws every mesh with Rhino's selected-object material;
            // otherwise each item uses its own shader, which carries the input colour.
            if (_previewItems.Count == 0) return;
            if (this.Attributes.Selected)
            {
                var argsS = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                foreach (var item in _previewItems)
                {
                    item.Geometry.DrawViewportMeshes(argsS);
                }
            }
            else
            {
                foreach (var item in _previewItems)
                {
                    var argsN = new GH_PreviewMeshArgs(args.Viewport, args.Display, item.Shader, args.MeshingParameters);
                    item.Geometry.DrawViewportMeshes(argsN);
                }
            }
        }
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (texts != null)
            {
                // Labels are drawn as Arial 3D text of height 20 in model units, centred on their
                // plane, and each Text3d is disposed right after it is drawn.
                int height = 20;
                for (int i = 0; i < texts.Count; i++)
                {
                    Text3d text = new Text3d(texts[i].Key, texts[i].Value, height)
                    {
                        FontFace = "Arial",
                        HorizontalAlignment = TextHorizontalAlignment.Center,
                        VerticalAlignment = TextVerticalAlignment.Middle
                    };
                    args.Display.Draw3dText(text, System.Drawing.Color.Black);
                    text.Dispose();
                }
            }
            if (_previewItems != null)
            {
                foreach (GH_CustomPreviewItem item in _previewItems)
                {
                    // Outlines are the lines Utils.GetUnweldedEdges returns for each panel mesh,
                    // drawn black and one pixel thick.
                    List<Line> lines = Utils.GetUnweldedEdges((item.Geometry as GH_Mesh).Value);
                    foreach (var line in lines)
                    {
                        args.Display.DrawLine(line, System.Drawing.Color.Black, 1);
                    }
                }
            }
            if (circles != null)
            {
                foreach (var circle in circles)
                {
                    args.Display.DrawCircle(circle, System.Drawing.Color.Black);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("75754A85-B606-42C6-AF49-9081E1544865");
    }
}
