/*
 * Creates or replaces a block definition for a 2D vertical profile inside a File3dm.
 * Create2DVProfIDef puts the given geometry, plus nested instances of other named blocks, on the
 * Supports > VerticalProfiles layer. It deletes any definition with the same name, then adds the
 * new one with its base point at the world origin and returns its index.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using EvroNo.Profiles;

namespace EvroNo.Grasshopper.Export
{
    public class ExportUtils
    {
        public static int Create2DVProfIDef(File3dm file, string name, List<GeometryBase> baseGeoms, List<KeyValuePair<string,List<Transform>>> otherDefs)
        {
            Layer supportLayer = file.AllLayers.FindName("Supports", Guid.Empty);
            Layer vertProfLayer = file.AllLayers.FindName("VerticalProfiles", supportLayer.Id);

            var instanceDefinitions = file.AllInstanceDefinitions;

            // geoms and attrs are kept in step, one attribute set per geometry in the same order,
            // because the definition is added from both lists together.
            List<GeometryBase> geoms = new List<GeometryBase>();
            List<ObjectAttributes> attrs = new List<ObjectAttributes>();

            foreach(var geom in baseGeoms)
            {
                geoms.Add(geom);
                ObjectAttributes attr = new ObjectAttributes();
                attr.LayerIndex = vertProfLayer.Index;

                attrs.Add(attr);
            }

            // Each entry names an existing block and the transforms to place it with. A name that
            // isn't found is reported on the command line and skipped; otherwise one nested
            // instance is added per transform.
            foreach(var iDef in otherDefs)
            {
                var defName = iDef.Key;
                var iDefGeos = instanceDefinitions.FindName(defName);
                if(iDefGeos == null)
                {
                    RhinoApp.WriteLine("Блок " + defName + " не найден.");
                    continue;
                }
                foreach (var tr in iDef.Value)
                {
                    InstanceReferenceGeometry instance2DT = new InstanceReferenceGeometry(iDefGeos.Id, tr);
                    geoms.Add(instance2DT);

                    ObjectAttributes attr = new ObjectAttributes();
                    attr.LayerIndex = vertProfLayer.Index;
                    attrs.Add(attr);
                }


            }

            // The existing definition with this name is deleted first, so the name then refers
            // only to the newly added content.
            var defi = instanceDefinitions.FindName(name);
            if (defi != null) instanceDefinitions.Delete(defi);
            var defIndex = instanceDefinitions.Add(name, string.Empty, Plane.WorldXY.Origin, geoms, attrs);

            return defIndex;
        }
    }
}
