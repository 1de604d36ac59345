using System.Collections.Generic;
using System.Linq;
using EvroNo.Kernel;


using Rhino.Geometry;
using Newtonsoft.Json;

namespace EvroNo.Hooks
{
    /// <summary>
    ///  Set of a <see cref="string"/> a <see cref="XaxisHookPosition"/> a <see cref="YaxisHookPosition"/> a <see cref="Point2d"/> a <see cref="HoleSettings"/> a <see cref="List{Hole}"/> a <see cref="Hooks.HookSide"/> and a <see cref="Plane"/>.
    /// This class define required element and possible declination of a hook instance, here's a <see cref="HookInProfile"/>. A hook instance can have a <see cref="Plane"/> of orientation if asked in local given axis direction <see cref="DivideAxis"/>. A <see cref="HookInProfile"/> also contain <see cref="Hole"/> corresponding to cnc settings. 
    /// </summary>
    public class HookInProfile
    {
        /// <summary>
        /// used for <see cref="JsonConstructorAttribute"/>
        /// </summary>
        [JsonConstructor]
        public HookInProfile() { }
        /// <summary>
        /// Initializes a new instance of type <see cref="HookInProfile"/> using an existing <paramref name="hookInProfile"/>
        /// </summary>
        /// <param name="hookInProfile">Existing <see cref="HookInProfile"/> used as template</param>
        public HookInProfile(HookInProfile hookInProfile)
        {
            // The name is rebuilt from Position, so a custom Name on the template is not carried
            // over.
            Name = hookInProfile.Position.ToString();
            Position = hookInProfile.Position;
            LocalCoordinates = hookInProfile.LocalCoordinates;
            TypeName = hookInProfile.TypeName;
            Side = hookInProfile.Side;
            // The hole list is shared with the template rather than duplicated, so editing a Hole
            // through either instance changes both.
            Holes = hookInProfile.Holes;
        }

        /// <summary>
        /// Gets or sets the name of the hook
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the position of the hook in profile (Left to Right, Bottom to Up)
        /// </summary>
        public HookPosition Position { get; set; }
        
        /// <summary>
        /// Gets or sets the type name
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets on which side hook is.
        /// </summary>
        public HookSide Side { get; set; }
        
        /// <summary>
        /// Gets or sets the local coordinates of the hook
        /// </summary>
        public Point2d LocalCoordinates { get; set; }
        
        /// <summary>
        /// Gets or sets the hook plane
        /// </summary>
        public Plane Plane { get; set; }
        
        /// <summary>
        /// Gets or sets the hook holes.
        /// </summary>
        public List<Hole> Holes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HookInProfile"/> class
        /// </summary>
        /// <param name="position">position in profile (left to right)</param>
        /// <param name="coordinates">local coordinates on the profile</param>
        /// <param name="settings">settings of the hook type</param>
        /// <param name="side">side of the hook</param>
        public HookInProfile(HookPosition position, Point2d coordinates, HookTypeSettings settings, HookSide side)
        {
            Position = position;
            // Name is set before GetHoles runs because every hole name is built from it.
            Name = Position.ToString();
            LocalCoordinates = coordinates;
            TypeName = settings.Name;
            Side = side;
            Holes = GetHoles(settings);
        }

        /// <summary>
        /// Calculate holes based on <paramref name="settings"/>
        /// </summary>
        /// <param name="settings">settings corresponding to hook settings</param>
        /// <returns>set of calculated <see cref="Hole"/> usually 3 <see cref="Hole"/>,</returns>
        public List<Hole> GetHoles(HookTypeSettings settings)
        {
            // The settings list is copied so the Select below does not enumerate the caller's list
            // directly.
            List<HoleSettings> holes = new List<HoleSettings>(settings.Points);
            // Without local coordinates each hole still gets its number and name, but position is
            // unset and diameter and depth are NaN, so hole count stays consistent.
            return LocalCoordinates != Point2d.Unset
              ? holes.Select((HoleSettings o, int i) => new { o, i })
              .Select(p => new Hole(
                   Name,
                   p.i + 1,
                   Side == HookSide.Right ? new Point2d(-p.o.Point.X, p.o.Point.Y) : new Point2d(p.o.Point.X, p.o.Point.Y),
                   p.o.Diameter,
                   p.o.Depth)).ToList()
              : holes.Select((HoleSettings o, int i) => new { o, i }).Select(p => new Hole(Name, p.i + 1, Point2d.Unset, double.NaN, double.NaN)).ToList();

        }

        /// <summary>
        /// Calculate the plane of the hook
        /// </summary>
        /// <param name="crv">supposed to be DivideAxis, but could be any base curve, corresponding to an axis of the wooden profile </param>
        public void ConstructHookPlane(Curve crv)
        {
            if (LocalCoordinates != Point2d.Unset)
            {
                var xLoc = LocalCoordinates.X;
                var yLoc = LocalCoordinates.Y;
                var len = crv.GetLength();

                // LocalCoordinates.X is a distance along the curve, not a parameter, so it is
                // converted to a parameter first; the success flag is discarded.
                _ = crv.LengthParameter(xLoc, out double div);
                Point3d origin = crv.PointAt(div);
                // LocalCoordinates.Y lifts the hook origin along world Z rather than along the
                // curve normal.
                origin.Transform(Transform.Translation(0, 0, yLoc));
                Vector3d dir = crv.TangentAt(div);
                // The plane's X axis follows the curve tangent and its Y axis is world Z, so the
                // hook plane stands vertical along the axis.
                Plane = new Plane(origin, dir, Vector3d.ZAxis);
            }
            else
            {
                // Plane stays Unset when coordinates are unset, matching the placeholder holes
                // from GetHoles.
                Plane = Plane.Unset;
            }
        }
    }
}
