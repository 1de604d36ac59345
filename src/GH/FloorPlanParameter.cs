/*
 * Defines a FloorPlan parameter that stores FloorPlanGoo values and previews them in Rhino
 * viewports. The user cannot set its values through prompts or the custom menu entries. The
 * preview members pass the work to the built-in Grasshopper parameter preview helpers.
 */
namespace EvroNo.GH
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Grasshopper.Kernel;
    using Rhino.Geometry;

    public class FloorPlanParameter : GH_PersistentGeometryParam<FloorPlanGoo>, IGH_PreviewObject
    {
        /// <summary>
        /// Backing field for Hidden. It starts false, so the parameter shows its preview until the
        /// user hides it.
        /// </summary>
        private bool m_hidden;

        public FloorPlanParameter()
          : base(new GH_InstanceDescription("FloorPlan", "FP", "", "EvroNo", "Params")) { }

        protected override Bitmap Icon => null;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("1947BAFB-81E3-4CF0-839F-41785F2A0CC9");

        /// <summary>
        /// Returning cancel makes the "Set Multiple" prompt a no-op. Values can only arrive through
        /// wires or stored data.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<FloorPlanGoo> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref FloorPlanGoo value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// The placeholder item is invisible, so no custom entry appears in the context menu.
        /// </summary>
        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            return new ToolStripMenuItem() { Text = "Not available", Visible = false };
        }

        protected override ToolStripMenuItem Menu_CustomMultiValueItem()
        {
            return new ToolStripMenuItem() { Text = "Not available", Visible = false };
        }

        /// <summary>
        /// The box is computed on each request from the preview data the parameter holds.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        public bool Hidden { get => m_hidden; set => m_hidden = value; }
        public bool IsPreviewCapable => true;
    }
}
