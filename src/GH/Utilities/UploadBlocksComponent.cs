/*
 * When Run is true, builds the path of this assembly's Resources folder from its name and version
 * under the user's application-data packages tree. It then reads SupportElements.json there into a
 * list of SupportElType with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Rhino;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace EvroNo.GH.Utilities
{
  public class UploadBlocksComponent : GH_Component
  {

    public UploadBlocksComponent() : base("UploadBlocks", "UB", "Description", "EvroNo", "Utilities")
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
      if (!DA.GetData<bool>(0, ref run)) return;
      if (!run) return;

      var assemblyName = typeof(UploadBlocksComponent).Assembly.GetName();
      var name = assemblyName.Name;
      var version = assemblyName.Version;
      // The folder is packages, 8.0, the assembly name, its full version string, then Resources;
      // if SupportElements.json is not there, File.ReadAllText throws and the solve ends with that
      // exception.
      var pluginPath = Path.Combine(new string[]{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0", name, version.ToString(), "Resources" });
      var supportsJson = Path.Combine(pluginPath, "SupportElements.json");
      var content = File.ReadAllText(supportsJson);
      var support = JsonConvert.DeserializeObject<List<SupportElType>>(content);



    }
    protected override System.Drawing.Bitmap Icon => null;
    public override Guid ComponentGuid => new Guid("C73B934A-55BE-4BF2-8BA7-583998B8851E");
  }
}
