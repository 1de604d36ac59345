// Stand-in for Grasshopper (the Grasshopper SDK) and GH_IO, written for this project: namespaces the
// program imports without using their members, with one placeholder type each, and the attributes
// object of document objects (Attributes.Selected).
using Grasshopper.Kernel;

namespace GH_IO.Serialization { public interface GH_IWriter { } public interface GH_IReader { } }
namespace Grasshopper.GUI { public class GH_DocumentEditor { } }
namespace Grasshopper.GUI.Canvas { public class GH_Canvas { } }
namespace Grasshopper.Kernel.Special { public class GH_Group { } }
namespace Grasshopper.Kernel.Geometry { public class Node2 { } }
namespace Grasshopper.Kernel.Types.Grid { public interface IGH_Grid { } }
namespace Grasshopper.Kernel.Undo.Actions { public class GH_GenericObjectAction { } }
namespace Grasshopper.Rhinoceros.Model { public class ModelObject { } }

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : IGH_Attributes
    {
        public GH_ComponentAttributes(IGH_DocumentObject owner) { DocObject = owner; }
        public IGH_DocumentObject DocObject { get; }
        public bool Selected { get; set; }
    }
}
