// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.Render render
// materials (a basic material made from a DocObjects.Material) and the document's material table.
using System.Collections;
using System.Collections.Generic;
using Rhino.DocObjects;

namespace Rhino.Render
{
    public class RenderMaterial
    {
        internal Material Material;
        public string Name { get => Material.Name; set => Material.Name = value; }
        public System.Guid Id { get; } = System.Guid.NewGuid();

        public static RenderMaterial CreateBasicMaterial(Material material, RhinoDoc doc) =>
            new RenderMaterial { Material = new Material { Name = material?.Name, DiffuseColor = material?.DiffuseColor ?? System.Drawing.Color.White } };
    }

    public class RenderMaterialTable : IEnumerable<RenderMaterial>
    {
        internal readonly List<RenderMaterial> list = new List<RenderMaterial>();
        public bool Add(RenderMaterial material) { if (material == null || list.Contains(material)) return false; list.Add(material); return true; }
        public bool Remove(RenderMaterial material) => list.Remove(material);
        public IEnumerator<RenderMaterial> GetEnumerator() => new List<RenderMaterial>(list).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // `using static Rhino.Render.TextureGraphInfo;` needs the type; nothing in it is used.
    public static class TextureGraphInfo { }
}
