/*
 * Builds a single facade panel from a base curve and a grid cell. The full constructor lifts the
 * curve to the cell's bottom level and extrudes it upward into a surface and a thick mesh. It then
 * places hooks on a reversed copy of the lifted curve: GetGrid picks vertical levels from the
 * default profile's hole pattern, and DistributionHooks pairs every x axis with every chosen
 * level. FlipToCNC must run after Hooks is set, because it reads each hook's holes and writes
 * their machining coordinates, and Validation runs last. GetSurfaceCenterPlane and GetBorder both
 * reset the shared Surface's domains to 0..1 before sampling it.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EvroNo.Hooks;
using EvroNo.Kernel.Panels;
using EvroNo.Profiles;

namespace EvroNo
{
    public class Panel
    {
        public string ID { get; private set; }
        public string PolyGuid { get; private set; }
        public Curve BaseCurve { get; set; }
        public Position Position { get; set; }
        public PanelType Type { get; set; }
        public Surface Surface { get; set; }
        public Mesh Mesh { get; set; }
        /// <summary>
        /// Holds the offset of the x axis named U, read in the full constructor; VL below holds the
        /// offset of the axis named S.
        /// </summary>
        public double VR { get; private set; }
        public double VL { get; private set; }
        public List<HookInProfile> Hooks { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        public Interval VerticalInterval { get; set; }
        public Material Material { get; set; }
        public int Petal { get; set; }
        public double Thickness { get; set; }
        /// <summary>
        /// True when the panel is taller than it is long; FlipToCNC then turns hole coordinates a
        /// quarter turn for machining.
        /// </summary>
        public bool TurnToFabrication => Length < Height;
        public bool IsValid { get; private set; }

        // Валидация панели и её признание валидной
        private void Validation(ProjectSettings projectSettings)
        {
            bool isValid = true;
            // Only the length is checked against the settings: with the default MaxPanelWidth of
            // 2600, a panel of length 2700 gets IsValid false, and the height never affects the
            // result.
            if (Length > projectSettings.MaxPanelWidth) isValid = false;
            IsValid = isValid;
        }
        public Panel() { }
        public Panel(Curve baseCurve, Cell cell, PanelType type, List<XAxis> xDirectionAxis, PolyProps polyProps, ProjectSettings projectSettings)
        {
            PolyGuid = polyProps.Guid;
            Thickness = polyProps.Thickness;
            VerticalInterval = cell.VInterval;
            Position = cell.Position;
            Type = type;
            Petal = projectSettings.Petal;
            ID = cell.ID;
            BaseCurve = baseCurve;
            var baseCurveLifted = baseCurve.DuplicateCurve();
            // Moving the copy up by the cell's T0 puts the surface, mesh and hooks at the cell's
            // real height, while BaseCurve keeps the unmoved curve.
            baseCurveLifted.Transform(Transform.Translation(new Vector3d(0, 0, cell.VInterval.T0)));
            Length = baseCurve.GetLength();
            Height = cell.VInterval.T1 - cell.VInterval.T0;
            Surface baseSurf = Surface.CreateExtrusion(baseCurveLifted, new Vector3d(0, 0, Height));
            // Transpose(true) swaps the surface's U and V directions in place; GetBorder later
            // slices along direction 1 of this transposed surface.
            baseSurf.Transpose(true);
            Surface = baseSurf;
            Mesh = Utils.PanelMeshFromCurve(baseCurveLifted, Vector3d.ZAxis, Height, Thickness);
            Curve hookPath = baseCurveLifted.DuplicateCurve();
            // The reversed copy means hookPath starts where the lifted curve ends.
            hookPath.Reverse();
            VR = xDirectionAxis.Where(x => x.Name == XaxisHookPosition.U).FirstOrDefault().Offset;
            VL = xDirectionAxis.Where(x => x.Name == XaxisHookPosition.S).FirstOrDefault().Offset;
            Material = Utils.GetPanelCellMat(cell, polyProps, projectSettings);
            // The order matters here: FlipToCNC iterates Hooks and uses Length, so it must follow
            // both assignments.
            Hooks = GetGrid(hookPath, xDirectionAxis, projectSettings);
            FlipToCNC();
            Validation(projectSettings);
        }
        // Фрагмент панели
        public Panel(Position position, PanelType type, Material material, Surface surface, List<HookInProfile> hooks, double length, double height)
        {
            // Only these seven members are set; the rest, such as ID, Mesh, Petal and IsValid,
            // keep their defaults.
            Position = position;
            Type = type;
            Surface = surface;
            Hooks = hooks;
            Length = length;
            Height = height;
            Material = material;
        }


        /// <summary>
        /// Returns a frame at the surface's parametric centre, and flip reports whether that frame
        /// was rotated.
        /// </summary>
        public Plane GetSurfaceCenterPlane(out bool flip)
        {
            flip = false;
            // Both domains of the shared Surface are reset to 0..1 so that (0.5, 0.5) is the
            // parametric middle; the change stays on the Surface object.
            Surface.SetDomain(0, new Interval(0, 1));
            Surface.SetDomain(1, new Interval(0, 1));
            Surface.FrameAt(0.5, 0.5, out Plane pln);
            // A panel shorter than 500 gets its frame turned a quarter turn about the normal: a
            // length of 450 gives flip true, while 500 does not.
            if (Length < 500)
            {
                pln.Rotate(Math.PI / 2, pln.ZAxis);
                flip = true;
            }
            return pln;
        }

        /// <summary>
        /// Maps the panel type to a one-letter code; Undefined and any unlisted value both give
        /// "?".
        /// </summary>
        public string GetPanelTypeName()
        {
            switch (this.Type)
            {
                case PanelType.Undefined: return "?";
                case PanelType.Flat: return "s";//straight
                case PanelType.Corner: return "c";
                case PanelType.UType: return "u";
                default: return "?";
            }
        }
        /// <summary>
        /// Returns the joined edge outline of each strip of the surface: one strip normally, or
        /// five when the material name is "601".
        /// </summary>
        public List<Curve> GetBorder()
        {
            List<Curve> result = new List<Curve>();
            List<Surface> surfs = new List<Surface>();
            int partCount = 1;
            if (Material.Name == "601") partCount = 5;
            Surface.SetDomain(0, new Interval(0, 1));
            Surface.SetDomain(1, new Interval(0, 1));
            // For five parts this gives 0, 0.2, 0.4, 0.6, 0.8 and 1, so the loop below makes five
            // V slices, each spanning the full U range.
            List<double> uvs = Enumerable.Range(0, partCount + 1).Select(x => (double)x / partCount).ToList();
            List<UVInterval> intervals = new List<UVInterval>();
            for (int i = 0; i < uvs.Count - 1; i++)
            {
                intervals.Add(new UVInterval(new Interval(0, 1), new Interval(uvs[i], uvs[i + 1])));
            }
            surfs.AddRange(intervals.Select(uv => Surface.Trim(uv.U, uv.V)).ToList());
            foreach (Surface s in surfs)
            {
                Curve[] c = s.ToBrep().DuplicateEdgeCurves(true);
                // The join tolerance is a little over twice the active document's absolute
                // tolerance, and only the first joined curve of each strip is kept.
                double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2.1;
                Curve crv = Curve.JoinCurves(c, tol).First();
                result.Add(crv);
            }
            return result;
        }
        /// <summary>
        /// Returns a plane and a radius for every hole of every hook, in hook order.
        /// </summary>
        public List<KeyValuePair<Plane, double>> GetAllHoles()
        {
            List<KeyValuePair<Plane, double>> result = new List<KeyValuePair<Plane, double>>();
            for (int i = 0; i < Hooks.Count; i++)
            {
                HookInProfile hook = Hooks[i];
                Plane hookPlane = hook.Plane;
                List<Hole> holes = hook.Holes;
                for (int j = 0; j < holes.Count; j++)
                {
                    Point2d p = holes[j].Position;
                    Point3d localP = new Point3d(p.X, p.Y, 0);
                    // Maps the hole's 2D position into world space on the hook plane. For example,
                    // with origin (0,0,0), XAxis (1,0,0) and YAxis (0,0,1), a hole at (0, 64)
                    // lands at (0, 0, 64). The Z term is always zero.
                    Point3d worldP = hookPlane.Origin + localP.X * hookPlane.XAxis + localP.Y * hookPlane.YAxis + localP.Z * hookPlane.ZAxis;
                    // Each result plane keeps the hook plane's axes and only moves its origin; the
                    // stored value is the radius, half the diameter.
                    Plane localPln = new Plane(hookPlane);
                    localPln.Origin = worldP;
                    result.Add(new KeyValuePair<Plane, double> (localPln, holes[j].Diameter/ 2));
                }
            }
            return result;
        }
        /// <summary>
        /// Writes CNCPosition for every hole, using the hole position plus its hook's
        /// LocalCoordinates.
        /// </summary>
        public void FlipToCNC()
        {
            for (int i = 0; i < Hooks.Count; i++)
            {
                List<Hole> holes = Hooks[i].Holes;
                Point2d hookLocalCoords = Hooks[i].LocalCoordinates;
                for (int j = 0; j < holes.Count; j++)
                {
                    Point2d cP = holes[j].Position + hookLocalCoords;                    
                    // For a tall panel the point is turned: with Length 400 and a combined point
                    // of (100, 700), the CNC position is (700, 300). Otherwise the combined point
                    // is copied unchanged.
                    if (TurnToFabrication) holes[j].CNCPosition = new Point2d(cP.Y, Length - cP.X);
                    else holes[j].CNCPosition = new Point2d(cP);
                }
            }
            

        }
        /// <summary>
        /// Divides each dimension by 1000 before multiplying, so 1200 by 2500 gives 1.2 × 2.5 =
        /// 3.0.
        /// </summary>
        public double CalculateSquare()
        {
            return (Length / 1000.0) * (Height / 1000.0);
        }

        // Распределение иклей в рамках одной панели
        private List<HookInProfile> GetGrid(Curve baseCurve, List<XAxis> xDirectionAxis, ProjectSettings projectSettings)
        {
            // Both dictionaries must contain their Default entries, or the indexer throws.
            HookTypeSettings defaultHook = projectSettings.HookTypes[HookType.Default];
            VerticalProfilesGlobalSettings profSetts = projectSettings.Profiles[VerticalProfileType.Default];
            // уровни вторых иклей
            IEnumerable<double> allHooksLVL = profSetts.GetPossibleVerticalHoleLavels().Select(l => l - defaultHook.TenonHook);
            // Profile levels are first shifted by the hook's TenonHook, then by this start height
            // of the path, so the candidates are measured from the path's start point.
            double curveLevel = baseCurve.PointAtStart.Z;
            double bottomOffset = 37;
            double topOffset = 25 + projectSettings.HookTypes[HookType.Default].Points[1].Point.Y;
            List<YaxisHookPosition> yPosNames = new List<YaxisHookPosition> { YaxisHookPosition.A, YaxisHookPosition.B, YaxisHookPosition.C, YaxisHookPosition.D, YaxisHookPosition.E, YaxisHookPosition.F, YaxisHookPosition.G, YaxisHookPosition.H, YaxisHookPosition.I };
            List<YAxis> yDirectionAxis = new List<YAxis>();
            List<double> allHooksLVLInPanel = allHooksLVL.Select(l => l - curveLevel).ToList();
            // Only levels at least 37 above the path and at most Height minus topOffset are kept;
            // they stay in the ascending order the profile produced.
            List<double> addPNLVLs = allHooksLVLInPanel.Where(l => l >= bottomOffset && l <= Height - topOffset).ToList();
            List<double> actualPNLVL = new List<double>();
            if (addPNLVLs.Count > 2)
            {
                // Targets are spread evenly from the first to the last candidate, and each one
                // snaps to its nearest candidate. For example, 7 candidates with HookYaxisSteps 3
                // give ceil(6 / 3) + 1 = 3 targets: the first, middle and last levels.
                int stepCount = (int)Math.Ceiling((double)(addPNLVLs.Count - 1) / Material.HookYaxisSteps) + 1;
                List<double> iniPnls = new List<double> { };
                double newStep = addPNLVLs.Last() - addPNLVLs.First();
                double firstPos = addPNLVLs.First();
                for (int i = 0; i < stepCount; i++)
                {
                    iniPnls.Add(firstPos);
                    firstPos = firstPos + (newStep / (stepCount - 1));
                }
                actualPNLVL = iniPnls.Select(cL => addPNLVLs.OrderBy(x => Math.Abs(x - cL)).First()).ToList();
            }
            else if (addPNLVLs.Count >= 1 && addPNLVLs.Count <= 2)
            {
                // With one or two candidates a single level is kept, the one nearest their
                // midpoint. For 100 and 164 both are 32 away, and the stable OrderBy keeps 100,
                // the lower.
                double center = (addPNLVLs.Last() - addPNLVLs.First()) / 2 + addPNLVLs.First();
                actualPNLVL.Add(addPNLVLs.OrderBy(x => Math.Abs(x - center)).First());
            }
            else Rhino.RhinoApp.WriteLine("Внимание! В Панели " + ID + " отсутствуют икли!");

            // Levels are named A, B, C and so on in ascending order; with no levels the list stays
            // empty, so no hooks are made after the command-line warning.
            for (int a = 0; a < actualPNLVL.Count; a++)
            {
                yDirectionAxis.Add(new YAxis(yPosNames[a], actualPNLVL[a]));
            }
            List<HookInProfile> result = DistributionHooks(baseCurve, defaultHook, yDirectionAxis, xDirectionAxis);
            return result;
        }

        // Расставление иклей в согласии с x и y направляющими
        public static List<HookInProfile> DistributionHooks(Curve baseCurve, HookTypeSettings hookSettings, List<YAxis> yDirections, List<XAxis> xDirections)
        {
            // Makes one hook for each pair of x axis and level, grouped by axis, so 3 axes and 2
            // levels give 6 hooks.
            double realLength = baseCurve.GetLength();
            List<HookInProfile> result = new List<HookInProfile>();
            for (int x = 0; x < xDirections.Count; x++)
            {
                XAxis xAx = xDirections[x];
                double distFromCorner = 0; // Расстояние иклей от начала/конца панели
                switch (xAx.Name)
                {
                    // S is measured back from the far end, T from the midpoint and U from the
                    // start: for a 1200 curve with offset 100 these give 1100, 700 and 100. Any
                    // other name leaves 0.
                    case XaxisHookPosition.S: distFromCorner = realLength - xAx.Offset; break;
                    case XaxisHookPosition.T: distFromCorner = realLength / 2.0 + xAx.Offset; break;
                    case XaxisHookPosition.U: distFromCorner = xAx.Offset; break;
                }
                for (int y = 0; y < yDirections.Count; y++)
                {
                    YAxis yAx = yDirections[y];
                    double hLvl = yAx.Offset;
                    HookInProfile h = new HookInProfile(new HookPosition(xAx.Name, yAx.Name), new Point2d(distFromCorner, hLvl), hookSettings, xAx.Side);
                    h.ConstructHookPlane(baseCurve);
                    result.Add(h);


                }
            }
            return result;
        }

        /// <summary>
        /// Дуплицирует панель
        /// </summary>
        public Panel Duplicate()
        {

            // Uses the fragment constructor, so the copy shares the same Surface object and Hooks
            // list with this panel; a change made through either shows in both.
            return new Panel(this.Position ,Type, Material, Surface, Hooks, Length, Height) ;
        }

    }
}
