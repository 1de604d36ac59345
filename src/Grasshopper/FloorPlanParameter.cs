/*
 * Provides the Grasshopper parameter for FloorPlanGoo data under EvroNo > Params, with viewport
 * preview. Setting values from Rhino is disabled: both prompt overrides return cancel, and the
 * custom single and multiple value menu items are created invisible. Mesh, wire and clipping-box
 * preview all go through the base class Preview_ helpers, and the Hidden toggle is stored in
 * m_hidden.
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
  public class FloorPlanParameter : GH_PersistentGeometryParam<FloorPlanGoo>, IGH_PreviewObject
  {
    public FloorPlanParameter()
      : base(new GH_InstanceDescription("FloorPlan", "FP", "", "EvroNo", "Params"))
    {
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    public override Guid ComponentGuid => new Guid("1947BAFB-81E3-4CF0-839F-41785F2A0CC9");

    /// <summary>
    /// Returning cancel ends Set Multiple without changing the persistent data; Prompt_Singular
    /// below does the same for Set One.
    /// </summary>
    protected override GH_GetterResult Prompt_Plural(ref List<FloorPlanGoo> values)
    {
      return GH_GetterResult.cancel;
    }

    protected override GH_GetterResult Prompt_Singular(ref FloorPlanGoo value)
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

    private bool m_hidden = false;

    public bool Hidden { get { return m_hidden; } set { m_hidden = value; } }

    public bool IsPreviewCapable { get { return true; } }
  }
}
