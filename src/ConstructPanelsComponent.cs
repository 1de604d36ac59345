/*
 * Grasshopper component that turns a list of curve Guids into facade wall systems. It checks the
 * license key and expiry date, then reads project info from the Rhino document's strings. It
 * deletes the objects left in the "WPSC_SS" group by an earlier run and builds one WallSystem per
 * curve, passing each the group index and a running segment number. Panels, doors, closets,
 * glasses, elevations, floor plans and a JSON support table are then sent to the outputs. Run time
 * is logged at the end of the solve and again at the next Rhino idle event.
 */
using Google.Apis.Util;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo.Actions;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvroNo.GH;
using EvroNo.Properties;

namespace EvroNo
{
    public class ConstructPanelsComponent : GH_Component
    {
        public ConstructPanelsComponent()
          : base("ConstructPanels", "CP", "Description", "EvroNo", "Construct") {}

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("CurveGuid", "cGuid", "Guid кривой, по которой необходимо потроить систему фасадных панелей", GH_ParamAccess.list);
            pManager.AddTextParameter("License", "License", "", GH_ParamAccess.item);
            // The license input is optional, so leaving it empty does not block the solve in
            // Grasshopper; SolveInstance then reports the missing key as a runtime error.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new PanelParameter(), "Panels", "Panels", "Панели", GH_ParamAccess.tree);
            pManager.AddRectangleParameter("Doors", "Doors", "Двери", GH_ParamAccess.tree);
            pManager.AddRectangleParameter("Closets", "Closets", "Шкафы", GH_ParamAccess.tree);
            pManager.AddRectangleParameter("Glasses", "Gl", "Стеклянная перегородка", GH_ParamAccess.tree);
            pManager.RegisterParam(new ElevationParameter(), "Elevation", "Es", "Равёртки", GH_ParamAccess.list);
            pManager.RegisterParam(new FloorPlanParameter(), "FloorPlan", "Fp", "Планы", GH_ParamAccess.list);
            pManager.AddTextParameter("SupportTable", "ST", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// Set at the start of each solve and read both at the end of SolveInstance and in OnIdle,
        /// so both timings measure from the same moment.
        /// </summary>
        private DateTime SolverStartTime { get; set; }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> crvsID = new List<string>();
            DA.GetDataList(0, crvsID);

            // The day count turns negative only after the fixed end date, and that is what the
            // expiry check below rejects.
            TimeSpan timeSpan = new DateTime(2030, 12, 31) - DateTime.Now;
            var numDM = timeSpan.Days;
            string licenseKey = string.Empty;
            // A missing key, or one that differs from the expected string, stops the solve with an
            // error before any geometry is touched.
            if (!DA.GetData(1, ref licenseKey) || licenseKey != "LICENSE-KEY-PLACEHOLDER")
            {
                RhinoApp.WriteLine("WPSC: Пожалуйста, укажите лицензионный ключ.");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Пожалуйста, укажите лицензионный ключ.");
                return;
            }
            if (numDM < 0)
            {
                RhinoApp.WriteLine("WPSC: Пожалуйста, обновите лицензию.");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Пожалуйста, обновите лицензию.");
                return;
            }

            SolverStartTime = DateTime.Now;
            RhinoApp.WriteLine($"Начато обновление модели в {DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)}");
            // OnIdle is subscribed here and removes itself on its first call, so the "full
            // completion" time is logged once after this solve.
            Hook();



            var projectInfo = GetProjectInfoFromRhino(RhinoDoc.ActiveDoc);
            var projectSettings = new ProjectSettings(projectInfo);
            // csNum counts every input curve, failed ones included, so the contour number printed
            // in error messages (csNum + 1) matches the curve's place in the input list.
            int csNum = 0;

            // Segment numbering is zero-based here: FirstSegNum 1 gives segNum 0. WallSystem takes
            // segNum by ref, so each system continues the numbering where the previous one
            // stopped. A FirstSegNum of 0 or less leaves segNum at 0 and only prints a message.
            int segNum = 0;
            if (projectInfo.FirstSegNum > 0)
                segNum = projectInfo.FirstSegNum - 1;
            else
                RhinoApp.WriteLine("Индекс не может быть отрицательным!");
            //GroupNum segments - first segment in petal will have num 1

            //Remove previous groups with Systems/SS object
            var index = 0;
            // Objects generated by this component are kept in the group "WPSC_SS". Deleting that
            // group's members before rebuilding stops repeated solves from piling up copies. If
            // the group does not exist yet it is created, and its index is passed to every
            // WallSystem.
            var docGroups = RhinoDoc.ActiveDoc.Groups;
            var groupName = "WPSC_SS";
            var gr = docGroups.FindName(groupName);
            if (gr != null)
            {
                index = gr.Index;
                var oldObjs = RhinoDoc.ActiveDoc.Objects.FindByGroup(index).Select(o => o.Id).ToList();
                RhinoDoc.ActiveDoc.Objects.Delete(oldObjs, false);
            }
            else
                index = docGroups.Add(groupName);



            List<WallSystem> wallSystems = new List<WallSystem>();
            foreach (var guid in crvsID)
            {
                try
                {
                    // A curve for which GetSystemPolyline returns false is skipped without a
                    // message. An exception is caught per curve and logged, so one bad contour
                    // does not stop the others from being built.
                    if (Utils.GetSystemPolyline(guid, projectSettings, out Polyline system, out PolyProps props))
                        wallSystems.Add(new WallSystem(system, props, projectSettings, csNum, ref segNum, index));
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Ошибка! Система панелей по Контуру c номером {csNum + 1} (Guid: {guid}) не была построена из-за ошибки!");
                    RhinoApp.WriteLine($"Детали: " + ex.Message);
                }
                csNum++;
            }
            // Because csNum is incremented for every Guid, this exits only when the input list is
            // empty, leaving all outputs unset.
            if (csNum == 0)
                return;


            // The Support of every built system is collected and passed, together with the
            // project's support element types, to GetAllElements; the result is serialized to JSON
            // for the SupportTable output.
            var supportTable = JsonConvert.SerializeObject(WallSystem.GetAllElements(wallSystems.Select(s => s.Support).ToList(), projectSettings.SupportElTypes));

            GH_Structure<IGH_Goo> panels = new GH_Structure<IGH_Goo>();
            GH_Structure<GH_Rectangle> ghDoors = new GH_Structure<GH_Rectangle>();
            GH_Structure<GH_Rectangle> ghClosets = new GH_Structure<GH_Rectangle>();
            GH_Structure<GH_Rectangle> ghGlasses = new GH_Structure<GH_Rectangle>();
            // Items from all systems are appended in system order with no path argument, so the
            // trees are not split into branches per system.
            panels.AppendRange(wallSystems.SelectMany(s => s.Panels.Select(p => new PanelGoo(p))));
            ghDoors.AppendRange(wallSystems.SelectMany(s => s.Doors.Select(d => new GH_Rectangle(d.Boundary))));
            ghClosets.AppendRange(wallSystems.SelectMany(s => s.Closets.Select(c => new GH_Rectangle(c.Boundary))));
            ghGlasses.AppendRange(wallSystems.SelectMany(s => s.Glasses.Select(c => new GH_Rectangle(c.Boundary))));

            DA.SetDataTree(0, panels);
            DA.SetDataTree(1, ghDoors);
            DA.SetDataTree(2, ghClosets);
            DA.SetDataTree(3, ghGlasses);
            DA.SetDataList(4, wallSystems.Select(s => s.Elevation));
            DA.SetDataList(5, wallSystems.Select(s => s.FloorPlan));
            DA.SetData(6, supportTable);
            // Duration makes the span positive even if the system clock moved backwards during the
            // solve.
            var workTime = (DateTime.Now - SolverStartTime).Duration();
            RhinoApp.WriteLine($"Обновление модели завершено в {DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} за {workTime.TotalMilliseconds:0} ms");
        }

        private void Hook()
        {
            RhinoApp.Idle += OnIdle;
        }

        private void UnHook()
        {
            RhinoApp.Idle -= OnIdle;
        }

        /// <summary>
        /// Runs when Rhino next becomes idle after the solve, so the time it logs also covers work
        /// done after SolveInstance returned.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            var workTime = (DateTime.Now - SolverStartTime).Duration();
            RhinoApp.WriteLine($"Полное завершение расчёта в {DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} за {workTime.TotalMilliseconds:0} ms");
            UnHook();
        }

        /// <summary>
        /// Reads the project values from the document's "ProjectInfo" string section. Any value
        /// that is not a valid integer is reported and replaced by the same default that is used
        /// when the key is missing.
        /// </summary>
        public ProjectInfo GetProjectInfoFromRhino(RhinoDoc doc)
        {
            var projectName = GetPrInfString(doc, "ProjectName", "Soltevia Center St. Petersburg");
            GetPrInfString(doc, "Building", "O");
            // The space type is fixed to "O" here, whatever value is stored under "Building".
            var spaceType = "O";

            if (!int.TryParse(GetPrInfString(doc, "Stage", "0"), out int stage))
            {
                RhinoApp.WriteLine("Некорректное значение Stage");
                stage = 0;
            }

            if (!int.TryParse(GetPrInfString(doc, "Floor", "0"), out int floor))
            {
                RhinoApp.WriteLine("Некорректное значение FloorNumber");
                floor = 0;
            }
            if (!int.TryParse(GetPrInfString(doc, "Petal", "0"), out int petal))
            {
                RhinoApp.WriteLine("Некорректное значение Petal");
                petal = 0;
            }
            // The default of 1 matches the first-segment rule in SolveInstance, which numbers the
            // first segment as 1.
            if (!int.TryParse(GetPrInfString(doc, "FirstSegmentIndex", "1"), out int segmentNumber))
            {
                RhinoApp.WriteLine("Некорректное значение FirstSegmentIndex");
                segmentNumber = 1;
            }
            return new ProjectInfo
            {
                ProjectName = projectName,
                SpaceType = spaceType,
                Stage = stage,
                FloorNumber = floor,
                Petal = petal,
                FirstSegNum = segmentNumber,
            };
        }

        /// <summary>
        /// A missing or empty value is replaced by the default, and that default is written back
        /// into the document. After the first run, every key therefore exists and can be edited in
        /// the document.
        /// </summary>
        private string GetPrInfString(RhinoDoc doc, string name, string defVal)
        {
            var value = doc.Strings.GetValue("ProjectInfo", name);
            if (string.IsNullOrEmpty(value))
            {
                doc.Strings.SetString("ProjectInfo", name, defVal);
                value = defVal;
            }
            return value;
        }

        protected override System.Drawing.Bitmap Icon => Resources.wpscIcon;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("C49E8302-6395-4E95-837B-16B76C258CDF");
    }
}
