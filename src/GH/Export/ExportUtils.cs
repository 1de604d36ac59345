/*
 * Builds or replaces a named block definition in an open 3dm file. The block is made from plain
 * geometry and from placed instances of other blocks already in that file. Every piece goes on the
 * VerticalProfiles layer under the top-level Supports layer, which the file is expected to
 * contain.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace EvroNo.GH.Export
{
    public class ExportUtils
    {
        public static int Create2DVProfIDef(File3dm file, string name, List<GeometryBase> baseGeoms, List<KeyValuePair<string, List<Transform>>> otherDefs)
        {
            Layer layerSupport = file.AllLayers.FindName("Supports", Guid.Empty);
            Layer layerVerticalProfiles = file.AllLayers.FindName("VerticalProfiles", layerSupport.Id);

            File3dmInstanceDefinitionTable Definition = file.AllInstanceDefinitions;

            List<GeometryBase> geoms = new List<GeometryBase>();
            List<ObjectAttributes> attributes = new List<ObjectAttributes>();

            //BASE BLOCK 
            foreach (var baseGeom in baseGeoms)
            {
                geoms.Add(baseGeom);
                ObjectAttributes att = new ObjectAttributes();
                att.LayerIndex = layerVerticalProfiles.Index;
                attributes.Add(att);
            }

            //OTHER BLOCK
            foreach (var otherDef in otherDefs)
            {
                // Each entry names an existing block and lists its transforms, giving one instance
                // reference per transform; an unknown name is reported and skipped.
                string otherName = otherDef.Key;
                InstanceDefinitionGeometry geometry = Definition.FindName(otherName);
                if (geometry == null)
                {
                    RhinoApp.WriteLine("Блок " + otherName + " не найден.");
                    continue;
                }

                foreach (var xForm in otherDef.Value)
                {
                    InstanceReferenceGeometry instance = new InstanceReferenceGeometry(geometry.Id, xForm);
                    geoms.Add(instance);

                    ObjectAttributes att = new ObjectAttributes();
                    att.LayerIndex = layerVerticalProfiles.Index;
                    attributes.Add(att);
                }
            }

            InstanceDefinitionGeometry instanceDefinition = Definition.FindName(name);
            // A definition with the same name is deleted first, so a repeat call replaces the
            // block instead of adding a second one; the base point is the world origin.
            if (instanceDefinition != null) { Definition.Delete(instanceDefinition); }

            // ExportFloorPlan uses the returned value as the index of the block it inserts.
            return Definition.Add(name, string.Empty, Plane.WorldXY.Origin, geoms, attributes);
        }
    }
}
