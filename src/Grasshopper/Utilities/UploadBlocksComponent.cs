/*
 * While Run is true, builds the path to SupportElements.json in the Resources folder of the
 * plug-in's installed package. The path sits under the user's AppData Rhinoceros "packages\7.0"
 * folder, named by assembly name and version. The file is then deserialized into a list of
 * SupportElType. The list stays local to SolveInstance.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Drawing.Imaging;
using EvroNo.Kernel.Segments;
using System.Reflection;
using System.Linq.Expressions;

namespace EvroNo.Grasshopper.Utilities
{
    public class UploadBlocksComponent : GH_Component
    {
        public UploadBlocksComponent()
          : base("UploadBlocks", "UB", "Description", "EvroNo", "Utilities")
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
            // The file is read only while Run is true.
            if (!DA.GetData(0, ref run)) return;
            if (!run) return;
            
            Assembly pluginAssembly = typeof(UploadBlocksComponent).Assembly;
            AssemblyName pluginAssemblyName = pluginAssembly.GetName();
            
            string pluginName = pluginAssemblyName.Name;
            Version version = pluginAssemblyName.Version;
            string versionDirectoryName = version.ToString();
            
            string rhinoPluginDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "McNeel",
                "Rhinoceros",
                "packages",
                "7.0",
                pluginName,
                versionDirectoryName,
                "Resources"
            );
            
            string fullPath = Path.Combine(rhinoPluginDirectory, "SupportElements.json");
            

            // ReadAllText throws if the folder or file does not exist, and nothing in this method
            // catches that.
            string json = File.ReadAllText(fullPath);
            List<SupportElType> supTypes = JsonConvert.DeserializeObject<List<SupportElType>>(json);
            
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            get { return new Guid("C73B934A-55BE-4BF2-8BA7-583998B8851E"); }
        }
    }
}
