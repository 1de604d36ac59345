/*
 * Registers the Grasshopper parameter that carries PanelGoo values, named Panel with nickname P
 * under EvroNo > Params. Values cannot be set from Rhino, because both prompts cancel and the
 * custom value menu items are hidden. Preview and the clipping box are delegated to the base
 * Preview_ helpers, which work from the stored PanelGoo values and their own preview members.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace EvroNo.Grasshopper
{
    public class PanelParameter : GH_PersistentGeometryParam<PanelGoo>, IGH_PreviewObject
    {
        public PanelParameter()
          : base(new GH_InstanceDescription("Panel", "P", "Lorlenia Panel", "EvroNo", "Params"))
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Places the parameter in the fourth exposure group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Saved definitions refer to this parameter type by this GUID, so it must stay fixed for
        /// existing files to load it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("02FB81D9-165C-42EB-9081-E56960F386C6");

        protected override GH_GetterResult Prompt_Plural(ref List<PanelGoo> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref PanelGoo value)
        {
            return GH_GetterResult.cancel;
        }

        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            return new ToolStripMenuItem
            {
                Text = "Not available",
                Visible = false
            };
        }

        protected override ToolStripMenuItem Menu_CustomMultiValueItem()
        {
            return new ToolStripMenuItem
            {
                Text = "Not available",
                Visible = false
            };
        }

        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        /// <summary>
        /// Backs the Hidden preview toggle; its false default means stored panels are drawn from
        /// the start.
        /// </summary>
        private bool m_hidden = false;

        public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }

        public bool IsPreviewCapable { get { return true; } }


    }
}
