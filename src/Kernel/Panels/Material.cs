/*
 * Plain data holder for a material's name, three string parts and a step count; the parameterless
 * constructor leaves every property at its default.
 */
namespace EvroNo.Kernel.Panels
{
    public class Material
    {
        public string Name { get; set; }
        public string Basis { get; set; }
        public string Edge { get; set; }
        public string Face { get; set; }
        public int HookYaxisSteps { get; set; }
        public Material() { }
        public Material(string name, string basis, string edge, string face, int hookYaxisSteps) 
        {
            Name = name;
            Basis = basis;
            Edge = edge;
            Face = face;
            HookYaxisSteps = hookYaxisSteps;
        }
    }
}
