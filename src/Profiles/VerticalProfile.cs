/*
 * Builds the geometry of a vertical profile whose cross-section is a polyline of uniform
 * thickness, with filleted corners, that is extruded to a given height. GetContourParts is the
 * shared source: it splits each polyline segment into end pieces (Hole) and a middle piece (Gap),
 * then rounds the corners. GetContour, GetModel2DT and GetMesh each rebuild their result from
 * those parts. GetMesh turns the parts into a flat strip of coloured quads, white for Gap and
 * black for Hole. BuildMeshProfile then stacks extrusions of that strip in height layers, and in
 * gap layers the black areas are left open.
 */
using Rhino;
using Rhino.Geometry;
using System;
using EvroNo.GH;
using EvroNo.GH.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace EvroNo.Profiles
{
    /// <summary>
    /// The computed properties below rebuild their geometry from Parameters on every access, so
    /// reading one twice repeats the whole computation.
    /// </summary>
    public class VerticalProfile
    {
        public VerticalProfile(string name, string type, double height, Plane position3d, string axisID, Point2d position2d, VerticalProfilesGlobalSettings settings)
        {
            // Height is formatted as a whole number of at least four digits, so 2410 gives
            // "-2410". GetModel2DF strips this last dash-separated suffix again.
            Name = name + "-" + $"{height:0000}";
            Parameters = new VerticalProfilesParameters(name);
            GlobalSettings = settings;
            Type = type;
            Height = height;
            Position3D = position3d;
            Position2D = position2d;
            AxisID = axisID;
        }
        public string Name { get; set; }
        public string Type { get; set; }
        public double Height { get; set; }
        public Plane Position3D { get; set; }
        public string AxisID { get; set; }
        public VerticalProfilesParameters Parameters { get; set; }
        public VerticalProfilesGlobalSettings GlobalSettings { get; set; }
        public Point2d Position2D { get; set; }

        public PolyCurve Contour2D => GetContour();
        public List<Curve> Model2DF => GetModel2DF();
        public List<Curve> Model2DT => GetModel2DT();

        public Mesh Model3D => GetMesh();
        /// <summary>
        /// Returns cumulative heights along the profile, read from a table chosen by Type and the
        /// row whose key is within 0.1 of Height. For type L at 2410 the row is {174.5, 900, 700,
        /// 498}, which gives 174.5, 1074.5, 1774.5 and 2272.5. An unknown Type or an unmatched
        /// Height gives an empty list.
        /// </summary>
        public List<double> GetFastLvlsByProfLength()
        {
            var tolerance = 0.1;
            Dictionary<double, List<double>> lvls;
            switch (Type)
            {
                case "L":
                    lvls = new Dictionary<double, List<double>>()
                    {
                        {2410, new List<double>(){194.5-20, 900, 600+100, 598-100}},
                        {2460, new List<double>(){194.5-20, 900, 600+100, 650-100}},
                        {2510, new List<double>(){194.5-20, 900, 600+100, 700-100}},
                        {2560, new List<double>(){194.5-20, 900, 600+100, 750-100}},
                        {2610, new List<double>(){194.5-20, 900, 600+100, 800-100}},
                        {2660, new List<double>(){194.5-20, 900, 600+100, 800-100}},
                        {2710, new List<double>(){194.5-20, 900, 650+100, 800-100}},
                        {2760, new List<double>(){194.5-20, 900, 650+100, 850-100}},
                    };
                    break;
                case "S":
                    lvls = new Dictionary<double, List<double>>()
                    {
                        {228.5, new List<double>(){228.5/2}},
                        {278.5, new List<double>(){278.5/2}},
                        {328.5, new List<double>(){328.5/2}},
                        {378.5, new List<double>(){125, 118}},
                        {428.5, new List<double>(){125, 168}},
                        {478.5, new List<double>(){125, 168}},
                        {528.5, new List<double>(){125, 218}},
                        {578.5, new List<double>(){125, 268}},
                    };
                    break;
                default:
                    return new List<double>();
            }
            // The first row whose key lies strictly within ±0.1 of Height wins; if none does, lvl
            // stays empty and so does the result.
            List<double> lvl = new List<double>();
            foreach (var kvp in lvls)
            {
                double key = kvp.Key;

                if (Height > key - tolerance && Height < key + tolerance)
                {
                    lvl = kvp.Value;
                    break;
                }
            }
            // A running sum turns the section lengths into absolute levels; for S at 378.5, {125,
            // 118} becomes 125 and 243.
            double tLvl = 0;
            var lvls1 = new List<double>();
            for (int i = 0; i < lvl.Count; i++)
            {
                tLvl += lvl[i];
                lvls1.Add(tLvl);
            }
            return lvls1;
        }
        /// <summary>
        /// Returns the contour as an ordered list of straight and arc parts. Corner fillets are cut
        /// into the Differentiation output, and the list is open, so no fillet joins the last part
        /// back to the first.
        /// </summary>
        private List<ContourPart> GetContourParts()
        {
            // The left-offset side gets an inner radius of OutRadius minus Thickness, so the
            // outside of each bend is always OutRadius and the inside is always this value.
            var offsetInside = Parameters.OutRadius - Parameters.Thickness;
            var polyline = new Polyline(Parameters.Points.Select(p => new Point3d(p.X, p.Y, 0)));
            var lines = polyline.GetSegments().ToList();
            // Parameters.Gaps is indexed by segment, so it needs at least as many entries as the
            // polyline has segments.
            var lines1 = Differentiation(lines, Parameters.Gaps);
            var lines2 = new List<ContourPart>();
            // The parts are modified in place: trimming the start of part b here also carries into
            // the next pass, when that same part becomes part a and has its end trimmed.
            for (int i = 0; i < lines1.Count - 1; i++)
            {
                int a = i;
                int b = a + 1;
                Line line1 = lines1[a].Line;
                Line line2 = lines1[b].Line;
                Vector3d v1 = line1.To - line1.From;
                Vector3d v2 = line2.To - line2.From;
                v1.Unitize();
                v2.Unitize();

                var true_angle = Vector3d.VectorAngle(v1, v2);
                // The signed angle in WorldXY is below π for a left turn. A left turn takes
                // OutRadius, because the thickness offset lies on the left, inside the bend; a
                // right turn takes the smaller radius, because the offset lies outside.
                var radius = Vector3d.VectorAngle(v1, v2, Plane.WorldXY) < Math.PI ? Parameters.OutRadius : offsetInside;
                // s is the tangent length cut from each line to fit the fillet; for a 90° turn
                // with radius 5, tan(45°)·5 = 5.
                var s = Math.Tan(true_angle / 2) * radius;

                // Parts that come from one segment, split by Differentiation, are collinear and
                // give an angle of about 0. They are passed through unfilleted and untrimmed.
                if (true_angle > 0.01)
                {
                    lines1[a].Line = new Line(line1.From, line1.To - v1 * s);
                    lines2.Add(lines1[a]);
                }
                else
                {
                    lines2.Add(lines1[a]);
                    continue;
                }
                lines1[b].Line = new Line(line2.From + v2 * s, line2.To);
                // The arc is defined by its start point, its start tangent v1 and its end point,
                // so it meets both trimmed lines tangentially.
                Arc arc = new Arc(lines1[a].Line.To, v1, lines1[b].Line.From);
                // A fillet counts as Hole if either neighbouring part is Hole, so it is coloured
                // and cut together with that end piece.
                var type = lines1[a].Type == ContourType.Hole || lines1[b].Type == ContourType.Hole ? ContourType.Hole : ContourType.Gap;
                lines2.Add(new ContourPart(arc, ContourForm.Arc, type));
            }
            // The loop only appends part a, so the final part has to be added here.
            lines2.Add(lines1.Last());

            return lines2;
        }
        private PolyCurve GetContour()
        {
            var polyCurve = new PolyCurve();
            foreach (ContourPart contourPart in GetContourParts())
            {
                if (contourPart.Form == ContourForm.Line)
                    polyCurve.Append(contourPart.Line);
                else if (contourPart.Form == ContourForm.Arc)
                    polyCurve.Append(contourPart.Arc);
            }
            return polyCurve;
        }
        /// <summary>
        /// Returns the side-view outline rectangles for a fixed set of profile names, with X as
        /// width and Y running from 0 up to Height. Any other name gives an empty list.
        /// </summary>
        private List<Curve> GetModel2DF()
        {
            // Everything after the last dash is dropped, so "VP-IN-L-2410" is matched as
            // "VP-IN-L".
            var lstNameParts = Name.Split('-').ToList();
            string checkName = string.Join("-", lstNameParts.Take(lstNameParts.Count - 1));
            var curves = new List<Curve>();
            switch (checkName)
            {
                case "VP-CO-032-23-U":
                    var rectangle32 = new Rectangle3d(Plane.WorldXY, new Interval(-16, 16), new Interval(0, Height));
                    curves.Add(new PolylineCurve(rectangle32.ToPolyline()));
                    break;
                case "VP-CO-104-23-U":
                    var rectangle104 = new Rectangle3d(Plane.WorldXY, new Interval(-52, 52), new Interval(0, Height));
                    curves.Add(new PolylineCurve(rectangle104.ToPolyline()));
                    break;
                case "VP-OU-CON-090-L":
                    var rectangle9091 = new Rectangle3d(Plane.WorldXY, new Interval(-16, 55), new Interval(0, Height));
                    curves.Add(new PolylineCurve(rectangle9091.ToPolyline()));
                    break;
                case "VP-OU-CON-090-R":
                    var rectangle9092 = new Rectangle3d(Plane.WorldXY, new Interval(-55, 16), new Interval(0, Height));
                    curves.Add(new PolylineCurve(rectangle9092.ToPolyline()));
                    break;
                // This name gets two rectangles, one over the full height and a narrower one that
                // starts 50 above the base.
                case "VP-IN-L":
                    var rectangleIN1 = new Rectangle3d(Plane.WorldXY, new Interval(-25, 15), new Interval(0, Height));
                    var rectangleIN2 = new Rectangle3d(Plane.WorldXY, new Interval(15, 36), new Interval(50, Height));
                    curves.Add(new PolylineCurve(rectangleIN1.ToPolyline()));
                    curves.Add(new PolylineCurve(rectangleIN2.ToPolyline()));
                    break;
                case "VP-IN-R":
                    var rectangleIN3 = new Rectangle3d(Plane.WorldXY, new Interval(-36, -15), new Interval(50, Height));
                    var rectangleIN4 = new Rectangle3d(Plane.WorldXY, new Interval(-15, 25), new Interval(0, Height));
                    curves.Add(new PolylineCurve(rectangleIN3.ToPolyline()));
                    curves.Add(new PolylineCurve(rectangleIN4.ToPolyline()));
                    break;
            }
            return curves;
        }
        /// <summary>
        /// Builds one closed outline of the thickness band. It offsets the contour by Thickness,
        /// links the ends of the original and the offset with two lines, and joins the four curves.
        /// It returns null if the offset or the join does not produce exactly one curve.
        /// </summary>
        private List<Curve> GetModel2DT() 
        {
            PolyCurve contour = GetContour();
            var curves = contour.Offset(Plane.WorldXY, -Parameters.Thickness, 0.001, CurveOffsetCornerStyle.Sharp);
            if (curves == null || curves.Length != 1) 
            {
                return null;
            }
            var curve1 = curves.First();
            // The four curves are ordered so that they chain end to start: offset start, contour,
            // contour end, offset end.
            var line1 = new Line(curve1.PointAtStart, contour.PointAtStart);
            var line2 = new Line(contour.PointAtEnd, curve1.PointAtEnd);
            var cLine1 = new LineCurve(line1);
            var cLine2 = new LineCurve(line2);
            var join = Curve.JoinCurves(new Curve[] { contour, cLine1, curve1, cLine2 });
            if (join.Length != 1) 
            {
                return null;
            }
            return new List<Curve>() { join.First() };
        }
        /// <summary>
        /// Builds the cross-section strip and passes it to BuildMeshProfile together with the
        /// type-specific bottom offset and the layer sizes from GlobalSettings.
        /// </summary>
        public Mesh GetMesh()
        {
            Mesh mesh = new Mesh();
            int vertIndex = 0;

            var contourParts = GetContourParts();
            for (int i = 0; i < contourParts.Count; i++)
            {
                ContourPart contourPart = contourParts[i];
                switch (contourPart.Form)
                {
                    case ContourForm.Line:
                        var line1 = contourPart.Line;
                        // OffsetLine moves the line to its left. OffsetArc, given the same
                        // Thickness, moves the arc to the same side, so the quads stay on one face
                        // of the contour.
                        var line2 = OffsetLine(line1, Parameters.Thickness);
                        LinesToMesh(ref mesh, ref vertIndex, contourPart.Type, line1, line2);
                        break;
                    case ContourForm.Arc:
                        var arc1 = contourPart.Arc;
                        var arc2 = OffsetArc(arc1, Parameters.Thickness);

                        // Arcs are approximated by chords of about 15° (at least one), so a 90°
                        // fillet becomes 6 quads. The outer and inner arcs share the same
                        // parameters, so their chords pair up one to one.
                        var baseAngle = contourPart.Arc.AngleDegrees;
                        var angleDomain = 15;

                        // A 40° arc gives round(2.67) = 3 chords; a 5° arc would round to 0, so
                        // the minimum of 1 applies.
                        int count = Math.Max(1, (int)Math.Round(baseAngle / angleDomain));

                        var parameters = Enumerable.Range(0, count + 1)
                                                   .Select(n => (double)n / count)
                                                   .ToList();
                        var arcPoints1 = parameters.Select(t => arc1.PointAt(t * arc1.AngleDomain.Length)).ToList();
                        var arcPoints2 = parameters.Select(t => arc2.PointAt(t * arc2.AngleDomain.Length)).ToList();

                        var arcPolyline1 = new Polyline(arcPoints1);
                        var arcPolyline2 = new Polyline(arcPoints2);
                        var arcs1 = arcPolyline1.GetSegments().ToList();
                        var arcs2 = arcPolyline2.GetSegments().ToList();
                        for (int j = 0; j < arcs1.Count; j++)
                        {
                            var arcLine1 = arcs1[j];
                            var arcLine2 = arcs2[j];
                            LinesToMesh(ref mesh, ref vertIndex, contourPart.Type, arcLine1, arcLine2);
                        }
                        break;
                }
            }
            // This pulls together vertices that lie within 0.001 of each other, so the separately
            // added quads meet exactly. ExtrudeMesh depends on this when it tests for shared
            // corners.
            mesh.Vertices.Align(0.001, null);
            // Types other than L and S start their layers at height 0.
            double bottomOffset = 0;
            if (Type == "L")
            {
                bottomOffset = 88;
            }
            else if (Type == "S")
            {
                bottomOffset = 80;
            }
            double gap = GlobalSettings.Gap;
            double solid = GlobalSettings.Body;
            double minEnd = GlobalSettings.MinEnd;
            // These are 1-based gap positions that RemoveGaps fills in with solid material.
            var emptyLvl = new List<int>() { 14, 33 };
            return BuildMeshProfile(mesh, Height, bottomOffset, minEnd, solid, gap, emptyLvl);
        }
        
        /// <summary>
        /// Appends one quad built from four new vertices, ordered line1.From, line1.To, line2.To,
        /// line2.From, so edge AB is the contour side and edge CD is the offset side. vertIndex
        /// must equal the current vertex count, and it advances by 4. Vertices are never shared
        /// between quads.
        /// </summary>
        public static void LinesToMesh(ref Mesh mesh, ref int vertIndex, ContourType type, Line line1, Line line2) 
        {
            List<Point3d> points = new List<Point3d>();
            points.Add(line1.From);
            points.Add(line1.To);
            points.Add(line2.To);
            points.Add(line2.From);
            // Every vertex of the quad gets the same colour; BuildMeshProfile rejects any face
            // whose four colours differ.
            var color = System.Drawing.Color.White;
            if (type == ContourType.Hole)
            {
                color = System.Drawing.Color.Black;
            }
            foreach (var item in points)
            {
                mesh.Vertices.Add(item);
                mesh.VertexColors.Add(color);
            }
            mesh.Faces.AddFace(vertIndex, vertIndex + 1, vertIndex + 2, vertIndex + 3);
            vertIndex += 4;
        }
        /// <summary>
        /// Arc is a struct, so the caller's arc is left unchanged. When the arc's plane normal
        /// points down, the arc turns clockwise and its left side is the outside, so the radius
        /// grows. Otherwise the left side is toward the centre and the radius shrinks.
        /// </summary>
        public Arc OffsetArc(Arc arc, double offset)
        {
            Arc arc1 = arc;
            if (arc1.Plane.ZAxis.Z < 0)
            {
                arc1.Radius += offset;
            }
            else
            {
                arc1.Radius -= offset;
            }
            return arc1;
        }
        /// <summary>
        /// Returns a copy of the line shifted sideways by offset, using only its XY direction.
        /// </summary>
        public Line OffsetLine(Line line, double offset)
        {
            Vector3d vec = new Point3d(line.To.X, line.To.Y, 0) - new Point3d(line.From.X, line.From.Y, 0);
            vec.Unitize();
            // Rotating the direction +90° about Z points it to the left of the line's direction,
            // so a positive offset always moves the line to the left.
            vec.Rotate(Math.PI / 2, Vector3d.ZAxis);
            Line line1 = line;
            double offsetValue = offset;
            Transform translate = Transform.Translation(vec * offsetValue);
            line1.Transform(translate);
            return line1;
        }
        /// <summary>
        /// Splits each line by its PGap: OffsetL and OffsetR are lengths measured from the start
        /// and from the end, and they become Hole pieces, with the rest as a Gap piece. For length
        /// 100, OffsetL 10 and OffsetR 20 this gives Hole 0–10, Gap 10–80 and Hole 80–100. Zero
        /// offsets leave the whole line as one Gap part.
        /// </summary>
        public List<ContourPart> Differentiation(List<Line> pLines, List<PGap> gaps)
        {
            var contourPartLines = new List<ContourPart>();
            for (int i = 0; i < pLines.Count; i++)
            {
                Line line = pLines[i];
                var length = pLines[i].Length;
                var pgap = gaps[i];
                Interval intervalLeft = Interval.Unset;
                Interval intervalRight = Interval.Unset;
                Interval mainLine = new Interval(0, 1);
                // Offsets are turned into normalized line parameters, so an OffsetL of 10 on a
                // length of 100 gives 0.1.
                if (pgap.OffsetL != 0) 
                {
                    var param = pgap.OffsetL / length;
                    intervalLeft = new Interval(0, param);
                    mainLine.T0 = param;
                }
                if (pgap.OffsetR != 0)
                {
                    var param = (length - pgap.OffsetR) / length;
                    mainLine.T1 = param;
                    intervalRight = new Interval(param, 1);
                }
                // Interval.Unset marks a side without an end piece, which is then skipped.
                if (intervalLeft != Interval.Unset) 
                {
                    contourPartLines.Add(new ContourPart(new Line(line.PointAt(intervalLeft.T0), line.PointAt(intervalLeft.T1)), ContourForm.Line, ContourType.Hole));
                }
                contourPartLines.Add(new ContourPart(new Line(line.PointAt(mainLine.T0), line.PointAt(mainLine.T1)), ContourForm.Line, ContourType.Gap));
                if (intervalRight != Interval.Unset) 
                {
                    contourPartLines.Add(new ContourPart(new Line(line.PointAt(intervalRight.T0), line.PointAt(intervalRight.T1)), ContourForm.Line, ContourType.Hole));
                }
            }
            return contourPartLines;
        }

        /// <summary>
        /// Extrudes the cross-section strip into a stack of layers. Even layers (bottom, solids,
        /// top) use the whole strip. Odd layers (gaps) extrude only the white faces and cap the
        /// black faces at their bottom and top, so black areas are open there. It returns null for
        /// a face with mixed vertex colours or for a height too small to hold one gap.
        /// </summary>
        public Mesh BuildMeshProfile(Mesh mainMesh, double profileHeight, double bottomOffset, double minTopLength, double solidPartSize, double gapPartSize, List<int> emptyPartPositions)
        {
            Mesh filterMesh1 = new Mesh();
            Mesh filterMesh2 = new Mesh();
            filterMesh1.Vertices.AddVertices(mainMesh.Vertices);
            filterMesh2.Vertices.AddVertices(mainMesh.Vertices);
            var colors = mainMesh.VertexColors.ToList();
            // Both filter meshes start with all vertices of mainMesh, so face indices copy over
            // unchanged. Compact later drops the vertices that no face in that filter uses.
            for (int i = 0; i < mainMesh.Faces.Count; i++)
            {
                MeshFace face = mainMesh.Faces[i];
                List<Color> lstColor = new List<Color>()
                {
                    colors[face.A],
                    colors[face.B],
                    colors[face.C],
                    colors[face.D],
                };
                // A face is accepted only if all four of its vertex colours match. A mismatch logs
                // the face index and aborts the whole build.
                if (lstColor.Distinct().Count() != 1)
                {
                    RhinoApp.WriteLine($"Полигон {i} имеет некорректный цвет");
                    return null;
                }
                Color settedColor = lstColor.Distinct().First();
                Color white = Color.White;
                Color black = Color.Black;
                // Colours are compared through ToArgb, so only the colour value counts. A face
                // that is neither white nor black is logged and left out of both filters.
                if (settedColor.ToArgb().Equals(white.ToArgb()))
                {
                    filterMesh1.Faces.AddFace(face);
                }
                else if (settedColor.ToArgb().Equals(black.ToArgb()))
                {
                    filterMesh2.Faces.AddFace(face);
                }
                else
                {
                    RhinoApp.WriteLine($"Полигон {i} имеет некорректный цвет");
                }
            }
            filterMesh1.Compact();
            filterMesh2.Compact();
            filterMesh1.Normals.ComputeNormals();
            filterMesh2.Normals.ComputeNormals();
            var baseMesh = mainMesh.DuplicateMesh();
            var filteredMesh1 = filterMesh1.DuplicateMesh();
            var filteredMesh2 = filterMesh2.DuplicateMesh();
            // This is the height left for repeating gap-plus-solid pairs after the bottom offset,
            // the minimum top and the final gap. With height 2410, bottom 88, MinEnd 50, Gap 10
            // and Body 40, it is 2262, which gives floor(2262/50) = 45 pairs.
            double allSpace = profileHeight - bottomOffset - minTopLength - gapPartSize;
            if (allSpace <= 0) return null;
            int partsCount = (int)Math.Floor(allSpace / (gapPartSize + solidPartSize));

            List<double> zLvls = new List<double>();
            zLvls.Add(bottomOffset);
            for (int i = 0; i < partsCount; i++)
            {
                zLvls.Add(gapPartSize);
                zLvls.Add(solidPartSize);
            }
            zLvls.Add(gapPartSize);
            // The top takes whatever height remains, so it is always at least minTopLength, and
            // the layers sum exactly to profileHeight; in the example above it is 62.
            double topPart = profileHeight - bottomOffset - (gapPartSize + solidPartSize) * partsCount - gapPartSize;
            zLvls.Add(topPart);
            // The list now reads bottom, n pairs of gap and solid, a final gap, and the top. Even
            // indices hold solid layers and odd indices hold gaps.
            RemoveGaps(zLvls, emptyPartPositions);
            Mesh meshProfile = new Mesh();
            // The flipped copy at z = 0 closes the bottom, with its normals facing down.
            Mesh cloned_mesh = baseMesh.DuplicateMesh();
            cloned_mesh.Flip(true, true, true);
            meshProfile.Append(cloned_mesh);
            double currentHeight = 0;
            for (int i = 0; i < zLvls.Count; i++)
            {
                double height = zLvls[i];
                if (i % 2 == 0)
                {
                    meshProfile.Append(ExtrudeMesh(baseMesh, currentHeight, height));
                }
                else
                {
                    // The black faces of the gap layer are capped at the layer's base and,
                    // flipped, at its upper height.
                    var ext_mesh = ExtrudeMesh(filteredMesh1, currentHeight, height);
                    Mesh clone_mesh = filteredMesh2.DuplicateMesh();
                    clone_mesh.Transform(Transform.Translation(Vector3d.ZAxis * currentHeight));
                    ext_mesh.Append(clone_mesh);
                    Mesh duplicated_mesh = clone_mesh.DuplicateMesh();
                    duplicated_mesh.Flip(true, true, true);
                    duplicated_mesh.Transform(Transform.Translation(Vector3d.ZAxis * height));
                    ext_mesh.Append(duplicated_mesh);
                    meshProfile.Append(ext_mesh);

                }
                currentHeight += zLvls[i];
            }
            // This is the top cap at profileHeight, which is also the sum of all layers.
            Mesh topmesh = baseMesh.DuplicateMesh();
            topmesh.Transform(Transform.Translation(Vector3d.ZAxis * profileHeight));
            meshProfile.Append(topmesh);
            // Identical vertices are merged, every edge is unwelded, and the edges are then
            // rewelded with a 30° angle tolerance; this decides where vertex normals are shared
            // across edges.
            meshProfile.Vertices.CombineIdentical(true, true);
            meshProfile.Unweld(0, true);
            meshProfile.Weld(Math.PI / 6);

            meshProfile.Normals.ComputeNormals();
            return meshProfile;

        }
        /// <summary>
        /// Fills each listed 1-based gap by merging it with the solid layers on both sides. Gap k
        /// sits at index 2k−1, so gap 14 merges indices 26, 27 and 28 into one solid layer.
        /// </summary>
        private void RemoveGaps(List<double> allParts, List<int> positions)
        {
            var sortPositions = new List<int>(positions);
            // Positions are processed from the highest down, so a merge never moves the index of a
            // gap still to be processed.
            sortPositions.Sort();
            sortPositions.Reverse();
            for (int i = 0; i < sortPositions.Count; i++)
            {
                int pos = sortPositions[i];
                // Integer division gives the number of gaps: with n pairs the list holds 2n+3
                // items, so gaps 1 to n+1 are valid and higher positions are ignored.
                if (pos <= (allParts.Count - 1) / 2)
                {
                    int index = pos * 2 - 1;
                    double newPart = allParts[index - 1] + allParts[index] + allParts[index + 1];
                    allParts.RemoveAt(index + 1);
                    allParts.RemoveAt(index);
                    allParts.RemoveAt(index - 1);
                    // Three items are removed and one is inserted, so the parity of the following
                    // layers, solid or gap, is kept.
                    allParts.Insert(index - 1, newPart);
                }
            }
        }
        /// <summary>
        /// Returns the side walls of mesh extruded from z = lvl to z = lvl + height. The first half
        /// of the vertices holds the bottom ring and the second half, offset by the input vertex
        /// count, holds the top ring.
        /// </summary>
        private static Mesh ExtrudeMesh(Mesh mesh, double lvl, double height)
        {
            Mesh surfMesh = new Mesh();
            // Each vertex is a copy, so transforming it leaves mesh unchanged. The second loop
            // therefore also starts from the original z.
            foreach (var vertex in mesh.Vertices)
            {
                vertex.Transform(Transform.Translation(Vector3d.ZAxis * lvl));
                surfMesh.Vertices.Add(vertex);
            }
            foreach (var vertex in mesh.Vertices)
            {
                vertex.Transform(Transform.Translation(Vector3d.ZAxis * (lvl + height)));
                surfMesh.Vertices.Add(vertex);
            }
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var face = mesh.Faces[i];

                // Each count includes the vertex itself. A count of 1 means no other quad has a
                // corner there, so that end of the strip is open.
                int a = mesh.Vertices.Where(v => (mesh.Vertices[face.A].DistanceTo(v) < 0.1)).Count();
                int b = mesh.Vertices.Where(v => (mesh.Vertices[face.B].DistanceTo(v) < 0.1)).Count();
                int c = mesh.Vertices.Where(v => (mesh.Vertices[face.C].DistanceTo(v) < 0.1)).Count();
                int d = mesh.Vertices.Where(v => (mesh.Vertices[face.D].DistanceTo(v) < 0.1)).Count();

                // Walls along AB (contour) and CD (offset) are always added. The end walls DA and
                // BC are added only where both corners are unshared, which closes the strip's open
                // ends and the edges of the black areas removed from the filtered mesh.
                if (a == 1 && d == 1) surfMesh.Faces.AddFace(face.D, face.A, face.A + mesh.Vertices.Count, face.D + mesh.Vertices.Count);
                surfMesh.Faces.AddFace(face.A, face.B, face.B + mesh.Vertices.Count, face.A + mesh.Vertices.Count);
                surfMesh.Faces.AddFace(face.C, face.D, face.D + mesh.Vertices.Count, face.C + mesh.Vertices.Count);
                if (b == 1 && c == 1) surfMesh.Faces.AddFace(face.B, face.C, face.C + mesh.Vertices.Count, face.B + mesh.Vertices.Count);
            }
            return surfMesh;
        }
    }
    /// <summary>
    /// Gives the lengths of the Hole end pieces that Differentiation cuts from the start (OffsetL)
    /// and the end (OffsetR) of one contour segment.
    /// </summary>
    public struct PGap
    {
        public double OffsetL;
        public double OffsetR;

        public PGap(double offsetL, double offsetR)
        {
            OffsetL = offsetL;
            OffsetR = offsetR;
        }

        /// <summary>
        /// Swaps the two ends, which describes the same pieces on a segment traversed in the
        /// opposite direction.
        /// </summary>
        public PGap Flip()
        {
            var l = OffsetL;
            return new PGap(OffsetR, l);
        }
    }
}
