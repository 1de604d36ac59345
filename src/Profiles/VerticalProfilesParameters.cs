/*
 * Fills the outline and groove data of a vertical wooden profile from a type string. The
 * constructor sets defaults, then a switch overwrites points, gaps and fastening type for each
 * known type. In every case shown, Gaps holds one entry fewer than Points, and its first and last
 * entries are (0, 0). The right-hand connector type and the left-hand inner type are built from
 * the data of their counterparts by reversing the point list, mirroring it across X and reversing
 * and flipping the gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using EvroNo.Kernel.Segments;

namespace EvroNo.Profiles
{
    /// <summary>
    /// Set of the following parameters: Points, Gaps, Wall Fastening Type, Thickness, Outer radius.
    /// </summary>
    public struct VerticalProfilesParameters
    {
        /// <summary>
        /// List of points of vertices of the polyline corresponding to the wooden profile of an element.
        /// </summary>
        public List<Point2d> Points;
        /// <summary>
        /// <see cref="List{T}"/> of <see cref="PGap"/>. <see cref="PGap"/> define wooden profile's groove's dimension. For <see cref="Plinth"/> and <see cref="Cornice"/>, <see cref="PGap"/> refer to the dimension of groove and the size of the gap where a certain profile will be available.
        /// </summary>
        public List<PGap> Gaps;
        /// <summary>
        /// Fastening type name chosen by the constructor for each profile type; it stays empty for
        /// an unknown type.
        /// </summary>
        public string WallFasteningType;
        /// <summary>
        /// Profile wooden thickness. Result of panel final thickness are: 6 * n + <see cref="Thickness"/>.n define number of profiles in panel.
        /// </summary>
        public double Thickness;
        /// <summary>
        /// Offset to apply on element's <see cref="Plane"/> if the profile needs extension for <see cref="BelongToWall"/> function.
        /// </summary>
        public double OutRadius;

        /// <summary>
        /// Initialize a new instance of type <see cref="VerticalProfilesParameters"/>
        /// </summary>
        /// <param name="type">Type of the whished profile.</param>
        public VerticalProfilesParameters(string type)
        {
            // A struct constructor must assign every field, so all five get values here before the
            // switch. A type string matching no case keeps empty lists, Thickness 1.5, OutRadius 3
            // and an empty fastening type.
            Points = new List<Point2d>();
            Gaps = new List<PGap>();
            Thickness = 1.5;
            OutRadius = 3;
            WallFasteningType = string.Empty;
            // Matching is exact and case-sensitive, and there is no default branch, so an
            // unmatched type is silently left at the defaults above.
            switch (type)
            {
                // Symmetric three-segment outline, 32 wide (X from -16 to 16) and 23 high.
                case "VP-CO-032-23-U":
                    Points = new List<Point2d>()
                    {
                        new Point2d(-16, 23),
                        new Point2d(-16, 0),
                        new Point2d(16, 0),
                        new Point2d(16, 23),
                    };
                    Gaps = new List<PGap>()
                    {
                        new PGap(0, 0),
                        new PGap(10, 10),
                        new PGap(0, 0)
                    };
                    WallFasteningType = "FASTENING-U-032";
                    break;
                // Same outline as the 032 type, widened to 104 (X from -52 to 52).
                case "VP-CO-104-23-U":
                    Points = new List<Point2d>()
                    {
                        new Point2d(-52, 23),
                        new Point2d(-52, 0),
                        new Point2d(52, 0),
                        new Point2d(52, 23),
                    };
                    Gaps = new List<PGap>()
                    {
                        new PGap(0, 0),
                        new PGap(10, 10),
                        new PGap(0, 0)
                    };
                    WallFasteningType = "FASTENING-U-104";
                    break;
                case "VP-OU-CON-090-L":
                    {
                        // tan(44°) ≈ 0.9657, so offset ≈ 38.63. The segment from (15, 0) to (55,
                        // offset) therefore rises at 44° over its 40 units of X.
                        double offset = Math.Tan(Rhino.RhinoMath.ToRadians(44)) * 40;

                        Points = new List<Point2d>()
                        {
                            new Point2d(-16,23 ),
                            new Point2d(-16,0 ),
                            new Point2d(15, 0),
                            new Point2d(55,offset ),
                            new Point2d(55,50.55 ),
                            new Point2d(30,50.55 )
                        };

                        Gaps = new List<PGap>()
                        {
                            new PGap(0,0),
                            new PGap(7.5,6.5),
                            new PGap(10,4.77),
                            new PGap(8,0),
                            new PGap(0,0)
                        };

                        WallFasteningType = "FASTENING-A";
                    }
                    break;
                // Starts from the VP-OU-CON-090-L vertices and gaps, then reverses and mirrors
                // them, so the two types are left and right counterparts.
                case "VP-OU-CON-090-R":
                    {
                        double offset = Math.Tan(Rhino.RhinoMath.ToRadians(44)) * 40;

                        Points = new List<Point2d>()
                        {
                            new Point2d(-16,23 ),
                            new Point2d(-16,0 ),
                            new Point2d(15, 0),
                            new Point2d(55,offset ),
                            new Point2d(55,50.55 ),
                            new Point2d(30,50.55 )
                        };
                        // Reversal comes before mirroring, so the resulting list starts at (-30,
                        // 50.55) and ends at (16, 23).
                        Points.Reverse();
                        for (int c = 0; c < Points.Count; c++)
                        {
                            // Point2d is a value type: Transform changes only this local copy, so
                            // it must be written back into the list or the mirror is lost.
                            Point2d point = Points[c];
                            // Mirroring in the world YZ plane negates X and keeps Y.
                            point.Transform(Transform.Mirror(Plane.WorldYZ));
                            Points[c] = point;
                        }

                        Gaps = new List<PGap>()
                        {
                            new PGap(0,0),
                            new PGap(7.5,6.5),
                            new PGap(10,4.77),
                            new PGap(8,0),
                            new PGap(0,0)
                        };

                        // Gaps are reversed along with the points so their order follows the
                        // reversed vertex list; each is then passed through PGap.Flip.
                        Gaps.Reverse();
                        Gaps = Gaps.Select(g => g.Flip()).ToList();
                        WallFasteningType = "FASTENING-A";
                    }
                    break;
                case "VP-IN-L":
                    Points = new List<Point2d>()
                        {
                            new Point2d(-23, -13.5),
                            new Point2d(0, -13.5),
                            new Point2d(0, 0),
                            new Point2d(40.10, 0 ),
                            new Point2d(40.10, 23 )
                        };

                    // Same reverse-then-mirror as the right connector. (40.10, 23) becomes the
                    // first vertex at (-40.10, 23), and (-23, -13.5) becomes the last at (23,
                    // -13.5).
                    Points.Reverse();
                    for (int c = 0; c < Points.Count; c++)
                    {
                        Point2d point = Points[c];
                        point.Transform(Transform.Mirror(Plane.WorldYZ));
                        Points[c] = point;
                    }

                    Gaps = new List<PGap>()
                    {
                        new PGap(0,0),
                        new PGap(7.5,0),
                        new PGap(0, 7.5),
                        new PGap(0,0)
                    };
                    // Reversed to follow the reversed points: (0,0), (0,7.5), (7.5,0), (0,0), then
                    // each is flipped.
                    Gaps.Reverse();
                    Gaps = Gaps.Select(g => g.Flip()).ToList();
                    WallFasteningType = "FASTENING-A";

                    break;
                case "VP-IN-R":
                    {

                        // Unmirrored outline of the inner pair, with its points and gaps used as
                        // written.
                        Points = new List<Point2d>()
                        {
                            new Point2d(-23, -13.5),
                            new Point2d(0, -13.5),
                            new Point2d(0, 0),
                            new Point2d(40.10, 0 ),
                            new Point2d(40.10, 23 )
                        };

                        Gaps = new List<PGap>()
                        {
                            new PGap(0,0),
                            new PGap(7.5,0),
                            new PGap(0, 7.5),
                            new PGap(0,0)
                        };
                        WallFasteningType = "FASTENING-A";


                    }
                    break;
            }
        }
    }
}
