/*
 * Takes one Panel and writes its stored values to twelve outputs. These are its identifiers, type,
 * geometry, sizes, hooks as JSON text, hole data and material name. Hole data is collected from
 * every hook of the panel into one flat list. Three outputs are built from that list: labels,
 * planes and diameters. Because all three come from the same list, the label, plane and diameter
 * at one index describe the same hole.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Newtonsoft.Json;
using System;
using System.Linq;
using EvroNo.Hooks;
using static Rhino.Render.TextureGraphInfo;

namespace EvroNo.GH
{
    public class DeconstructPanelComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructPanelComponent class.
        /// </summary>
        public DeconstructPanelComponent()
          : base("DeconstructPanel", "DP",
              "Выдает всю информацию по панели",
              "EvroNo", "Deconstruct")
        {
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The input accepts a single panel item, so each solve handles one panel.
            pManager.AddParameter(new PanelParameter(), "Panel", "P", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("ID", "ID", "ID панели.", GH_ParamAccess.item);
            pManager.AddTextParameter("PGuid", "PG", "Guid кривой, которой принадлежит панель", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "T", "Тип панели", GH_ParamAccess.item);
            pManager.AddSurfaceParameter("Surface", "S", "Поверхность панели", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "Mesh геометрия с толщиной", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "L", "Длина панели", GH_ParamAccess.item);
            pManager.AddNumberParameter("Height", "H", "Высота панели", GH_ParamAccess.item);
            // The hooks are emitted as JSON strings, the same text form that the hook deconstruct
            // component parses back into planes and sides.
            pManager.AddTextParameter("HookInProfiles", "HiP", "Икли панели", GH_ParamAccess.list);
            pManager.AddTextParameter("HolesNames", "hN", "Имена точек", GH_ParamAccess.list);
            pManager.AddPlaneParameter("HolesPoints", "hP", "Координат точек", GH_ParamAccess.list);
            pManager.AddNumberParameter("HolesDiameter", "hD", "Диаметры точек", GH_ParamAccess.list);
            pManager.AddTextParameter("Material", "M", "Материал", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This default Panel is only a holder for GetData to fill; it is never output unless
            // GetData succeeds.
            Panel panel = new Panel();  
            // With no panel connected, the component shows a warning and sets no outputs.
            if (!DA.GetData<Panel>(0, ref panel))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Подключите панель для отображения!");
                return;
            }

            DA.SetData(0, panel.ID);
            DA.SetData(1, panel.PolyGuid);
            DA.SetData(2, panel.Type.ToString());
            DA.SetData(3, panel.Surface);
            DA.SetData(4, panel.Mesh);
            DA.SetData(5, panel.Length);
            DA.SetData(6, panel.Height);
            // Each hook is serialized separately, giving one JSON string per hook, in the panel's
            // hook order.
            DA.SetDataList(7, panel.Hooks.Select(h => JsonConvert.SerializeObject(h)).ToList());   
            // SelectMany flattens the holes of all hooks into one list, in hook order and then
            // hole order. Outputs 8 to 10 all index into this one list.
            var holes = panel.Hooks.SelectMany(h => h.Holes).ToList();
            // Each label has five lines: the name, then X and Y rounded to two decimals, then the
            // diameter and the Z depth in default formatting. For example, X 12.345 prints as "X:
            // 12.35".
            DA.SetDataList(8, holes.Select(l => $"{l.Name}\nX: {l.CNCPosition.X:0.00}\nY: {l.CNCPosition.Y:0.00}\nD: {l.Diameter}\nZdepth: {l.ZDepth}"));
            // Each hole gets a plane at its CNC X and Y with Z set to 0. The plane uses the world
            // X and Y axes, so only the origin differs from hole to hole.
            DA.SetDataList(9, holes.Select(p => new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(p.CNCPosition.X, p.CNCPosition.Y, 0), Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Vector3d.YAxis)));
            DA.SetDataList(10, holes.Select(l => l.Diameter));
            // Only the material's name is output, not the material object.
            DA.SetData(11, panel.Material.Name);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("78BE1AF8-E271-4DF9-A6A2-CF09BEBFA534"); }
        }
    }
}
