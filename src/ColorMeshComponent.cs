using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;

/// <summary>
/// Grasshopper component that reads a mesh and a colour and previews the mesh shaded in that
/// colour; it has no outputs.
/// </summary>
public class ColorMeshComponent : GH_Component
{
    private Mesh _mesh; // Declare _mesh at the class level
    private Color _color; // Declare _color at the class level

    public ColorMeshComponent()
      : base("PreviewTest", "PTest", "Displays a mesh with specified color", "EvroNo", "Display")
    {
    }

    public override Guid ComponentGuid => new Guid("B75D08D2-9C54-4C92-B7D2-1A5FDDC2C7E9"); // Unique GUID

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddMeshParameter("Mesh", "M", "Mesh to color", GH_ParamAccess.item);
        pManager.AddColourParameter("Color", "C", "Color of the mesh", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        // No outputs required as it's a preview component
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Initialize _mesh as null before retrieving data
        _mesh = null;
        // Reset on every solve so a mesh or colour from an earlier run is never carried over into
        // this one.
        _color = Color.White; // Default to white if no color is provided

        // With no mesh input the solve stops here, _mesh stays null and the colour is never read.
        if (!DA.GetData(0, ref _mesh))
        {
            return; // Exit if no mesh is provided
        }

        // If the colour input is empty, the white set above is kept.
        DA.GetData(1, ref _color); // Retrieve color, defaults to white if not set
    }

    public override BoundingBox ClippingBox => _mesh == null ? BoundingBox.Empty : _mesh.GetBoundingBox(false);

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        if (_mesh == null) return;
        args.Display.DrawMeshShaded(_mesh, new Rhino.Display.DisplayMaterial(_color));
    }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
        // Keep this method empty for standard preview meshes
    }
}
