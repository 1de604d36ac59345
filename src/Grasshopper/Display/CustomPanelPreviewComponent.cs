/*
 * Previews panels in the Rhino viewport as shaded meshes with black outlines, hole circles and
 * ID/material labels, and produces no outputs. BeforeSolveInstance resets the shared lists,
 * SolveInstance fills them panel by panel, and the drawing overrides read them afterwards.
 * AppendRenderGeometry and DrawViewportMeshes use the preview items, while DrawViewportWires uses
 * the texts, the circles and the meshes inside the preview items. Only BeforeSolveInstance empties
 * texts and circles, so SolveInstance appends to them and relies on that reset having run first.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvroNo.Grasshopper.Display
{
    public class CustomPanelPreviewComponent : global::Grasshopper.Kernel.Components.GH_CustomPreviewComponent
    {
        /// <summary>
        /// Each item wraps one panel mesh as a GH_Mesh with the shared material, and
        /// DrawViewportWires casts Geometry back to GH_Mesh on that basis.
        /// </summary>
        private List<global::Grasshopper.Kernel.Components.GH_CustomPreviewItem> _previewItems;
        /// <summary>
        /// Union of the bounding boxes of all previewed panel meshes, restarted empty before and
        /// during each solve.
        /// </summary>
        private BoundingBox _boundingBox;
        private List<DisplayMaterial> _mats;
        /// <summary>
        /// One label text per non-null panel with the plane it is drawn on, filled in SolveInstance
        /// and drawn in DrawViewportWires.
        /// </summary>
        private List<KeyValuePair<string, Plane>> texts;
        /// <summary>
        /// Hole circles of every previewed panel, appended across all panels of one solve.
        /// </summary>
        private List<Circle> circles;


        public CustomPanelPreviewComponent()
        {
            this.Name = "CustomPanelPreview";
            this.NickName = "CPP";
            this.Description = "Display Panel";
            this.Category = "EvroNo";
            this.SubCategory = "Display";
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            get { return new Guid("75754A85-B606-42C6-AF49-9081E1544865"); }
        }

        protected override void RegisterInputParams(global::Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", global::Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "C", "", global::Grasshopper.Kernel.GH_ParamAccess.item, Color.White);
        }

        protected override void RegisterOutputParams(global::Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(global::Grasshopper.Kernel.IGH_DataAccess DA)
        {
            List<Kernel.Panels.Panel> panels = new List<Kernel.Panels.Panel>();
            // With no panels the items are emptied, the component data is cleared and a warning is
            // raised; texts and circles are already empty from BeforeSolveInstance.
            if (!DA.GetDataList(0, panels))
            {
                _previewItems = new List<global::Grasshopper.Kernel.Components.GH_CustomPreviewItem>();

                ClearData();
                AddRuntimeMessage(global::Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, "Подключите панели для отображения!");
                return;
            }

            // Ivory is used only if reading the colour input fails; the input itself defaults to
            // white.
            Color color = Color.Ivory;
            DA.GetData(1, ref color);

            // One display material is shared by all panels, so every mesh gets the same colour.
            var dispMat = new DisplayMaterial(color);

            _previewItems = new List<global::Grasshopper.Kernel.Components.GH_CustomPreviewItem>();
            _boundingBox = BoundingBox.Empty;

            //Add holes
            foreach (var panel in panels)
            {
                // Null entries in the list are skipped and produce no label, holes or mesh.
                if (panel == null) continue;
                var plane = panel.GetSurfaceCenterPlane(out var planeInside);
                var text = string.Empty;

                // When the centre plane lies inside the surface, the label stays on one line;
                // otherwise the material moves to a second line. For example, ID 12 with material
                // A gives "12 (A)" inside, or "12" above "(A)" otherwise.
                if (planeInside)
                {
                    text = panel.ID + " (" + panel.Material.Name + ")";
                }
                else
                {
                    text = panel.ID + "\n(" + panel.Material.Name + ")";
                }

                texts.Add(new KeyValuePair <string,Plane>(text, plane));

                // Each hole pair becomes a circle built from its key and value.
                circles.AddRange(panel.GetAllHoles()
                    .Select(p => new Circle(p.Key, p.Value))
                    .ToList());

                // The goo wrapper supplies shader, colour and material, all taken from the same
                // display material.
                var gooMat = new global::Grasshopper.Kernel.Types.GH_Material(dispMat);

                _boundingBox.Union(panel.Mesh.GetBoundingBox(false));

                _previewItems.Add(new global::Grasshopper.Kernel.Components.GH_CustomPreviewItem()
                {
                    Geometry = new global::Grasshopper.Kernel.Types.GH_Mesh(panel.Mesh),
                    Shader = gooMat.Value,
                    Colour = gooMat.Value.Diffuse,
                    Material = gooMat
                });

            }
        }

        /// <summary>
        /// Runs before each solve and is the only place texts and circles are emptied, so labels
        /// and holes from an earlier solve don't pile up.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _boundingBox = BoundingBox.Empty;
            _mats = new List<DisplayMaterial>();
            _previewItems = new List<global::Grasshopper.Kernel.Components.GH_CustomPreviewItem>();
            texts = new List<KeyValuePair<string,Plane>>();
            circles = new List<Circle>();
        }

        /// <summary>
        /// Feeds the rendered-mode pipeline. Nothing is added while document preview is disabled or
        /// wireframe, or before a solve has set the item list.
        /// </summary>
        public override void AppendRenderGeometry(global::Grasshopper.Kernel.GH_RenderArgs args)
        {
            var doc = OnPingDocument();
            if (doc != null && (doc.PreviewMode == global::Grasshopper.Kernel.GH_PreviewMode.Disabled ||
                                doc.PreviewMode == global::Grasshopper.Kernel.GH_PreviewMode.Wireframe))
                return;

            var items = _previewItems;

            if (items == null) return;
            // Iterates over a copy so the loop doesn't enumerate the field's list directly.
            items = new List<global::Grasshopper.Kernel.Components.GH_CustomPreviewItem>(items);

            if (items.Count != 0)
                foreach (var previewItem in items)
                    previewItem.PushToRenderPipeline(args);
        }

        public override void DrawViewportMeshes(global::Grasshopper.Kernel.IGH_PreviewArgs args)
        {
            // Render-mesh viewports already get the meshes through AppendRenderGeometry, so
            // drawing them here too would show them twice.
            if (args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                return;
            }
            if (_previewItems.Count == 0) return;

            // A selected component draws every mesh with the viewport's selected shading material
            // instead of each item's own shader.
            if (Attributes.Selected)
            {
                var pargs = new global::Grasshopper.Kernel.GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected,
                    args.MeshingParameters);
                foreach (var previewItem in _previewItems) previewItem.Geometry.DrawViewportMeshes(pargs);
            }
            else
            {
                foreach (var previewItem in _previewItems)
                {
                    var pargs = new global::Grasshopper.Kernel.GH_PreviewMeshArgs(args.Viewport, args.Display, previewItem.Shader,
                        args.MeshingParameters);
                    previewItem.Geometry.DrawViewportMeshes(pargs);
                }
            }
        }

        public override void DrawViewportWires(global::Grasshopper.Kernel.IGH_PreviewArgs args)
        {
            // Labels are 20 model units high, in Arial, centred horizontally and vertically on
            // their plane, and drawn in black.
            var textSize = 20;
            for (int i = 0; i < texts.Count; i++)
            {

                var text2D = new Text3d(texts[i].Key, texts[i].Value, textSize);
                {
                    text2D.FontFace = "Arial";
                    text2D.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                    text2D.VerticalAlignment = Rhino.DocObjects.TextVerticalAlignment.Middle;
                    args.Display.Draw3dText(text2D, Color.Black);
                    // A new Text3d is made for each label on each redraw, so each one is disposed
                    // right after drawing.
                    text2D.Dispose();
                }

            }

            foreach (var previewItem in _previewItems)
            {
                var mesh = (previewItem.Geometry as global::Grasshopper.Kernel.Types.GH_Mesh).Value;
                var edges = Utils.GetUnweldedEdges(mesh);
                foreach (var edge in edges)
                {
                    args.Display.DrawLine(edge, Color.Black, 1);
                }
            }

            foreach (var circle in circles)
            {
                args.Display.DrawCircle(circle, Color.Black);
            }
        }
    }

}
