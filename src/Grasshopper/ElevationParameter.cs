/*
 * Defines a Grasshopper parameter that holds ElevationGoo values and previews them in the Rhino
 * viewport. Values can only arrive through wires or saved definitions, because both Rhino prompts
 * cancel and the custom set-value menu items are hidden. Viewport drawing and the clipping box are
 * handed to the base class preview helpers, while the Hidden flag is kept in a private field.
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
  public class ElevationParameter : GH_PersistentGeometryParam<ElevationGoo>, IGH_PreviewObject
  {
    public ElevationParameter()
      : base(new GH_InstanceDescription("Elevation", "E", "", "EvroNo", "Params"))
    {
    }

    protected override System.Drawing.Bitmap Icon => null;

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    /// <summary>
    /// Grasshopper identifies this parameter type in saved definitions by this GUID, so changing it
    /// stops existing files from finding it.
    /// </summary>
    public override Guid ComponentGuid => new Guid("D31A9660-CE93-41F6-B4C7-870DF5916B8A");

    protected override GH_GetterResult Prompt_Plural(ref List<ElevationGoo> values)
    {
      return GH_GetterResult.cancel;
    }

    protected override GH_GetterResult Prompt_Singular(ref ElevationGoo value)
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
