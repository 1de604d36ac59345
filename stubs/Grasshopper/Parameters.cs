// Stand-in for Grasshopper (the Grasshopper SDK), written for this project: the typed params that
// the Add*Parameter methods create (Grasshopper.Kernel.Parameters). Guids are this stand-in's own.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    static class ParamTag
    {
        /// <summary>
        /// Every param gets category "Params", subcategory "Primitive" and the description name + "
        /// parameter". This includes the geometry params (Point, Curve, Mesh and the others), which
        /// Grasshopper lists under the "Geometry" subcategory.
        /// </summary>
        internal static GH_InstanceDescription Of(string name, string nickname) => new GH_InstanceDescription(name, nickname, name + " parameter", "Params", "Primitive");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean> { public Param_Boolean() : base(ParamTag.Of("Boolean", "Bool")) { } public override Guid ComponentGuid => new Guid("55e0ea53-f4bc-4714-96cd-1d6f1d20851a"); }
    public class Param_Colour : GH_PersistentParam<GH_Colour> { public Param_Colour() : base(ParamTag.Of("Colour", "Col")) { } public override Guid ComponentGuid => new Guid("41ede990-ae15-4185-beec-cac8a5af8bce"); }
    public class Param_Integer : GH_PersistentParam<GH_Integer> { public Param_Integer() : base(ParamTag.Of("Integer", "Int")) { } public override Guid ComponentGuid => new Guid("2a7ae811-1899-4495-92aa-69710e4a47f7"); }
    public class Param_Number : GH_PersistentParam<GH_Number> { public Param_Number() : base(ParamTag.Of("Number", "Num")) { } public override Guid ComponentGuid => new Guid("af6433bc-c66d-49d0-bb71-a4c79d27a96b"); }
    public class Param_String : GH_PersistentParam<GH_String> { public Param_String() : base(ParamTag.Of("Text", "Txt")) { } public override Guid ComponentGuid => new Guid("09bd7068-4009-476e-ba29-c9c050420230"); }
    public class Param_Point : GH_PersistentGeometryParam<GH_Point> { public Param_Point() : base(ParamTag.Of("Point", "Pt")) { } public override Guid ComponentGuid => new Guid("28648275-b523-4589-baae-969149bc6213"); }
    public class Param_Curve : GH_PersistentGeometryParam<GH_Curve> { public Param_Curve() : base(ParamTag.Of("Curve", "Crv")) { } public override Guid ComponentGuid => new Guid("fde6f0f8-b786-4727-b2dd-ece6604a73fa"); }
    public class Param_Line : GH_PersistentGeometryParam<GH_Line> { public Param_Line() : base(ParamTag.Of("Line", "Ln")) { } public override Guid ComponentGuid => new Guid("413f9ec5-35eb-4930-bfb5-3c0e84a69cce"); }
    public class Param_Plane : GH_PersistentGeometryParam<GH_Plane> { public Param_Plane() : base(ParamTag.Of("Plane", "Pln")) { } public override Guid ComponentGuid => new Guid("da070061-eee9-4f47-9a82-c2f9fb9bf447"); }
    public class Param_Rectangle : GH_PersistentGeometryParam<GH_Rectangle> { public Param_Rectangle() : base(ParamTag.Of("Rectangle", "Rec")) { } public override Guid ComponentGuid => new Guid("48f81ffc-c7ce-481e-8ffc-b0e7e9fe482d"); }
    public class Param_Surface : GH_PersistentGeometryParam<GH_Surface> { public Param_Surface() : base(ParamTag.Of("Surface", "Srf")) { } public override Guid ComponentGuid => new Guid("f2e5ac75-5a0a-4750-be9f-cd79a7c94440"); }
    public class Param_Mesh : GH_PersistentGeometryParam<GH_Mesh> { public Param_Mesh() : base(ParamTag.Of("Mesh", "M")) { } public override Guid ComponentGuid => new Guid("4cde4739-72a4-4c8f-aa9c-2fa7534c1827"); }
}
