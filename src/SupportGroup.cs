/*
 * Builds the parts list for one support node: the constructor reads a node type key, the node
 * origin and two direction vectors, and runs one switch case per key. Each case derives Rhino
 * planes from the node through GetLeftPlane, GetRightPlane, GetMiddlePlane or GetRouncCPlane, then
 * passes them to the Append and Add helpers. Those helpers place vertical profiles, brackets,
 * connectors, backings, fastenings, plinth and cornice pieces. All helpers write into the same
 * four public collections and the EdgesTotalLength sum, and fastener and tape totals build up
 * across calls. Plane, Vector3d and Point3d are RhinoCommon structs, so each `var` copy of a plane
 * can be moved or turned without changing the plane it came from.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using EvroNo.Profiles;
using EvroNo.Kernel;
using System.Linq;
using Grasshopper;
using System.Xml.Linq;


namespace EvroNo
{
	/// <summary>
	/// Holds everything generated for one node; the lists, dictionaries and length sum are filled
	/// only while the constructor runs, and nothing in this class clears them.
	/// </summary>
	public class SupportGroup
	{
		public AxisName AxisName { get; set; }
		public string Type { get; set; }
		public double PositionOnRedLine { get; set; }
		/// <summary>
		/// Every vertical profile a case creates, whether through AppendU32LongProfile,
		/// AppendU32ShortProfile or AppendGlPlCorProfile, or built directly in the InnerRC and
		/// UType cases.
		/// </summary>
		public List<VerticalProfile> VerticalProfiles { get; set; } = new List<VerticalProfile>();
		/// <summary>
		/// Placed parts, each paired with its plane: brackets, connectors, backings, wall
		/// fastenings, plinth and cornice pieces; ConnectorCD instances are added here too.
		/// </summary>
		public List<PieceElement> PieceElements { get; set; } = new List<PieceElement>();
		/// <summary>
		/// Fastener name to total count, summed through AddFasteners, so a repeated name adds to
		/// its count instead of replacing it.
		/// </summary>
		public Dictionary<string, int> Fasteners { get; set; } = new Dictionary<string, int>();
		/// <summary>
		/// Tape name to total length, summed through AddTapes in the same way as Fasteners.
		/// </summary>
		public Dictionary<string, double> Tapes { get; set; } = new Dictionary<string, double>();
		/// <summary>
		/// Running sum that each case adds to on its own terms: usually the long profile length
		/// once or twice, the short length in the door cases, a count-based value in UType, and
		/// nothing in cases such as End-FlatP, PanelMid and the OuterS, OuterAC and OuterOC ones.
		/// </summary>
		public double EdgesTotalLength { get; set; }

		/// <summary>
		/// Takes the node type from the key and the origin and two vectors from the value, then
		/// runs at most one switch case; a key matching no case leaves every collection empty and
		/// sets only AxisName, Type and PositionOnRedLine.
		/// </summary>
		public SupportGroup(
			KeyValuePair<string, NodeAngle> sGroupId,
			Axis axis, double position,
			PolyProps polyProps,
			ProjectSettings ps)
		{
			#region data
			var wallHeight = polyProps.Height;
			var thickness = polyProps.Thickness;
			var seam = polyProps.Seam;
			var plinth = polyProps.Plinth;
			var cornerRad = polyProps.RCornerParam.Radius;
			var cornerTail = polyProps.RCornerParam.Tail;
			var verticalSizes = polyProps.VSizes;
			#endregion

			this.AxisName = axis.Name;

			var nodeAngle = sGroupId.Value;
			// Both side planes are built for every type before the switch, so an unset node origin
			// throws here even in cases that use neither plane; an unset or zero vector makes the
			// matching plane Plane.Unset instead of throwing.
			var leftPlane = GetLeftPlane(nodeAngle);
			var rightPlane = GetRightPlane(nodeAngle);

			// The same key is stored as Type and used as the switch key below.
			var type = sGroupId.Key;
			Type = sGroupId.Key;
			PositionOnRedLine = position;

			#region offset value
			// Extra distance beyond the panel thickness: profiles and connectors are set at
			// thickness plus 2.5, plinth and cornice pieces at thickness plus 0.5.
			var glPlOffset = 2.5;
			var gypsumWallOffset = 0.5;
			#endregion

			// A 45 degree arc at the corner radius, plus the tail and half a seam. With radius
			// 100, tail 20 and seam 4 this is 78.54 + 20 + 2 = 100.54; it becomes the minus or
			// plus X insertion offset of profiles beside a rounded corner.
			var middleShift = (cornerRad * Math.PI / 4) + cornerTail + (seam / 2);
			// Bottom margin of the default profile type; brackets are placed at this height and
			// long profiles start from it.
			var marginB = ps.Profiles[VerticalProfileType.Default]
									  .MarginBottom;

			// Angle swept from Vector2 to Vector1 around the Z axis, in radians from 0 to 2π; half
			// of it turns a vector onto the bisector, and the angled cases feed it into tangent
			// and sine formulas.
			var ang = Vector3d.VectorAngle(nodeAngle.Vector2, nodeAngle.Vector1, Vector3d.ZAxis);

			#region calculation profile levels
			// Holds one connector level for each joint between vertical sizes, so fewer than two
			// sizes gives an empty list and no connector rows.
			var classicLvls = new List<double>();
			for (int i = 0; i < verticalSizes.Count - 1; i++)
			{
				// Level i is the sum of the first i+1 sizes, plus a full seam for each earlier
				// joint and half a seam for this one, plus the plinth. With sizes 1200, 1200, 300,
				// seam 4 and plinth 100 the levels are 1302 and 2506.
				classicLvls.Add(verticalSizes.Take(i + 1).Sum()
								+ (seam / 2 * (i + 1))
								+ (seam / 2 * i)
								+ plinth);
			}
			#endregion

			// Computed once for tape and edge length; the helpers compute their own lengths with
			// the same call. For a wall height of 2700 these are 2660 and 478.5.
			var longProfLength = ChooseProfileHeight(wallHeight, "L", false);
			var shortProfLength = ChooseProfileHeight(wallHeight, "S", false);

			// Each case places its own parts and adds its own tapes and edge length.
			switch (type)
			{
				#region Start-End
				// One profile 43 along the right plane's X and thickness + 2.5 along its Y, with
				// connectors only on its right side; the 2D insertion position records the same 43
				// at the bottom margin.
				case "End-FlatP":
					{
						var offsetFrom = 43;
						var profPlane = rightPlane;
						profPlane.Origin = profPlane.PointAt(offsetFrom, (thickness + glPlOffset), 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", false, true, polyProps, ps);
						break;
					}
				// Mirror of End-FlatP on the left plane, whose X axis points back along Vector1,
				// with connectors only on the left side.
				case "FlatP-End":
					{
						var offsetFrom = -43;
						var profPlane = leftPlane;
						profPlane.Origin = profPlane.PointAt(offsetFrom, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, false, polyProps, ps);
						break;
					}
				#endregion
				#region Start-Coaxial Corner
				// Plain joint: one centred profile at the node with connector rows on both sides,
				// plus double-sided tape over the long length.
				case "FlatP-CoaxC-FlatP":
					{
						var offsetFrom = 0;
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offsetFrom, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, true, polyProps, ps);

						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Corner profile beside a glass panel; connectors, backings and wall fastenings
				// come from AppendGlPlCorProfile, and a plinth and cornice are added on the same
				// corner.
				case "FlatP-CoaxC-Glass":
					{
						var profPlane = leftPlane;
						// The same list instance as classicLvls, not a copy.
						var profPlaneLvsLeft = classicLvls;

						// create profile

						var v1 = nodeAngle.Vector1;
						var v2 = nodeAngle.Vector2;
						// Vector3d.Rotate turns v2 in place, here by half the node angle toward
						// the bisector, before the shelf is measured against v1.
						v2.Rotate(ang / 2, Vector3d.ZAxis);
						// The shelf plus half a seam, less the thickness + 2.5 the profile plane
						// has already moved, is how far the profile still has to go along X.
						var shift = Utils.GetRoundCShelf(v2, v1, cornerRad, cornerTail) + seam / 2 - (thickness + glPlOffset);
						// The plane is set thickness + 2.5 back along the left plane's X and the
						// same distance out along Y; the negative shift passed next moves the
						// profile further along X.
						profPlane.Origin = leftPlane.PointAt(-(thickness + glPlOffset), thickness + glPlOffset, 0);

						AppendGlPlCorProfile(profPlane, -shift, middleShift, "left", position, profPlaneLvsLeft, polyProps, ps);


						// The plinth uses the same corner with the smaller thickness + 0.5 offset.
						var plancePlinth = leftPlane;
						plancePlinth.Origin = leftPlane.PointAt(-(thickness + gypsumWallOffset), thickness + gypsumWallOffset, 0);
						AddPlinth90R(plancePlinth);

						// The cornice starts as the plinth plane, is raised by the wall height
						// along its Z axis and is then turned half a turn about its own Y axis,
						// which reverses its X and Z axes.
						var cornicePlane = plancePlinth;
						cornicePlane.Origin = plancePlinth.PointAt(0, 0, wallHeight);
						cornicePlane.Rotate(Math.PI, cornicePlane.YAxis);
						AddCornice90L(cornicePlane);

						// Gasket tape for this case comes from AddCornice90L, so only the adhesive
						// tape is added here.
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Mirror of FlatP-CoaxC-Glass on the right plane: Vector1 is turned back by half
				// the angle, and the positive shift moves the profile the other way along X.
				case "Glass-CoaxC-FlatP":
					{
						var v1 = nodeAngle.Vector1;
						var v2 = nodeAngle.Vector2;
						v1.Rotate(-ang / 2, Vector3d.ZAxis);
						var shift = Utils.GetRoundCShelf(v2, v1, cornerRad, cornerTail) + seam / 2 - (thickness + glPlOffset);
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(thickness + glPlOffset, thickness + glPlOffset, 0);
						var profPlaneLvsLeft = classicLvls;

						AppendGlPlCorProfile(profPlane, shift, middleShift, "right", position, profPlaneLvsLeft, polyProps, ps);

						var plancePlinth = rightPlane;
						plancePlinth.Origin = rightPlane.PointAt(thickness + gypsumWallOffset, thickness + gypsumWallOffset, 0);
						AddPlinth90L(plancePlinth);

						var cornicePlane = plancePlinth;
						cornicePlane.Origin = plancePlinth.PointAt(0, 0, wallHeight);
						cornicePlane.Rotate(Math.PI, cornicePlane.YAxis);
						AddCornice90R(cornicePlane);

						// AddCornice90R adds no gasket tape, unlike AddCornice90L, so the 232
						// length is added here to match the mirrored case.
						AddTapes("STRIP-GASKED", 232);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Long profile 145 plus half a seam back along the right plane's X (−147 with seam
				// 4), connectors on its left only, and a short profile above it at the node at
				// height marginB + 2184.
				case "FlatP-CoaxC-Door":
					{
						var offsetFrom = -(145 + seam / 2);

						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offsetFrom, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, false, polyProps, ps);

						// Y of this insertion position is also the absolute base height that
						// AppendU32ShortProfile adds each fastening level to.
						var profPositions = new Point2d(0, 2184 + 23);
						var plane = rightPlane;
						plane.Origin = rightPlane.PointAt(0, thickness + glPlOffset, marginB + 2184);

						AppendU32ShortProfile(plane, profPositions, polyProps, ps);

						// In the door cases only the short profile's length goes into tape and
						// edge length.
						AddTapes("D-SIDED-ADH-TAPE", shortProfLength);
						EdgesTotalLength += shortProfLength;
						break;
					}
				// Mirror of FlatP-CoaxC-Door: the long profile moves forward by the same amount
				// and carries connectors on its right only.
				case "Door-CoaxC-FlatP":
					{
						var offsetFrom = (145 + seam / 2);
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offsetFrom, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", false, true, polyProps, ps);

						var profPositions = new Point2d(0, 2184 + 23);
						var plane = rightPlane;
						plane.Origin = rightPlane.PointAt(0, thickness + glPlOffset, marginB + 2184);

						AppendU32ShortProfile(plane, profPositions, polyProps, ps);

						AddTapes("D-SIDED-ADH-TAPE", shortProfLength);
						EdgesTotalLength += shortProfLength;
						break;
					}
				// Same as a plain joint, but with connectors on the left side only.
				case "FlatP-CoaxC-Closet":
					{
						var offsetFrom = 0;

						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offsetFrom, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, false, polyProps, ps);

						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Same as FlatP-CoaxC-Closet with connectors on the right side only.
				case "Closet-CoaxC-FlatP":
					{
						var offsetFrom = 0;

						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(0, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", false, true, polyProps, ps);

						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Places a 180 connector and its backing at each connector level, with no profile.
				case "UP-CoaxC-Glass":
					{
						foreach (var lvl in classicLvls)
						{
							// Each pass copies rightPlane afresh, so the quarter turn about the
							// plane's own origin does not add up across levels; the origin is then
							// moved in the turned frame.
							var plane = rightPlane;
							plane.Rotate((Math.PI / 2), Vector3d.ZAxis);
							plane.Origin = plane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							// The translation adds the level to the origin's current Z, so levels
							// count from the node origin's height.
							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-180", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-180", plane));
							AddFasteners("RIVET-3-6", 4);
						}

						break;
					}
				// Same as UP-CoaxC-Glass without the quarter turn.
				case "Glass-CoaxC-UP":
					{
						foreach (var lvl in classicLvls)
						{
							var plane = rightPlane;
							plane.Origin = plane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-180", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-180", plane));
							AddFasteners("RIVET-3-6", 4);
						}

						break;
					}
				#endregion
				#region Inner and Outer Corner
				// Two profiles on planes pushed out from the node along each vector by the rounded
				// shelf plus half a seam, inserted at −middleShift and +middleShift. L fastenings
				// follow the left profile's levels on the middle plane; the 90 connectors, plinth
				// and cornice also use the middle plane.
				case "RoundedCorner":
					{
						var middleCPlane = GetMiddlePlane(nodeAngle);

						var roundC = Utils.GetRoundCShelf(nodeAngle.Vector2, nodeAngle.Vector1, cornerRad, cornerTail);
						var roundLeftPlane = GetRouncCPlane(nodeAngle, thickness, glPlOffset, seam, roundC, true);
						var pos2d = new Point2d(-middleShift, marginB);
						// The returned profile is kept for its fastening levels; the left profile
						// gets connectors only on its left side and the right profile only on its
						// right.
						var profile = AppendU32LongProfile(roundLeftPlane, pos2d, "left", position, classicLvls, "profile", true, false, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						AppendFasteningL(middleCPlane, profile.GetFastLvlsByProfLength(), polyProps);

						var roundRightPlane = GetRouncCPlane(nodeAngle, thickness, glPlOffset, seam, roundC, false);
						var pos2dRight = new Point2d(middleShift, marginB);
						AppendU32LongProfile(roundRightPlane, pos2dRight, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						/* generation elements outer C */
						foreach (var lvl in classicLvls)
						{
							// One 90 connector and backing per level, at thickness + 2.5 along
							// both axes of the middle plane.
							var plane = middleCPlane;
							plane.Origin = middleCPlane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-090", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-090", plane));
							AddFasteners("RIVET-3-6", 4);
						}

						/* generation elements plinth and cornice */

						var plinthPlane = middleCPlane;
						plinthPlane.Origin = middleCPlane.PointAt((thickness + gypsumWallOffset), (thickness + gypsumWallOffset));

						PieceElements.Add(new PieceElement("FLOOR-CEILING-090-C", plinthPlane));
						AddFasteners("SCREW-CALC-SUL-FL", 2);

						// Plinth end connectors: one 184 along Y with its X following the plinth's
						// Y, one 184 along X with both axes reversed.
						var plinthPlaneB = new Plane(plinthPlane.PointAt(1, 184, 1),
													  plinthPlane.YAxis,
													 -plinthPlane.XAxis);

						PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", plinthPlaneB));

						var plinthPlaneE = new Plane(plinthPlane.PointAt(184, 1, 1),
													 -plinthPlane.XAxis,
													 -plinthPlane.YAxis);
						PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", plinthPlaneE));

						// Flip swaps the X and Y axes and reverses Z; the origin is then raised by
						// the wall height along the unflipped plinth plane's Z axis.
						var corniceePlane = plinthPlane;
						corniceePlane.Flip();
						corniceePlane.Origin = plinthPlane.PointAt(0, 0, wallHeight);
						PieceElements.Add(new PieceElement("FLOOR-CEILING-090-C", corniceePlane));
						AddFasteners("SCREW-CALC-SUL-FL", 2);
						AddTapes("STRIP-GASKED", 353);

						// Because the flipped plane has X and Y swapped, these two connectors land
						// at the same horizontal ends as the plinth's pair.
						var corniceB = new Plane(corniceePlane.PointAt(184, 1, 1),
												 -corniceePlane.XAxis,
												 -corniceePlane.YAxis);
						PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", corniceB));

						var corniceE = new Plane(corniceePlane.PointAt(1, 184, 1),
												 corniceePlane.YAxis,
												 -corniceePlane.XAxis);
						PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", corniceE));

						// Both profiles count, so the long length is added twice.
						EdgesTotalLength += (longProfLength * 2);
						break;
					}
				// Outer corner with two profiles; only the left one carries connectors, on its
				// left side, and the right one has none.
				case "FlatP-OuterC-Closet":
					{
						var fixOffset = thickness + glPlOffset;
						/* generation profile C2 plane */
						var componentPlaneL = rightPlane;
						// Turned a quarter clockwise about its own origin, then moved to a point
						// in the unturned right plane's frame: thickness + 2.5 along X and radius
						// + tail + half a seam along Y.
						componentPlaneL.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						componentPlaneL.Origin = rightPlane.PointAt(fixOffset, (cornerRad + cornerTail + seam / 2), 0);

						var pos2dLeft = new Point2d(-middleShift, marginB);
						AppendU32LongProfile(componentPlaneL, pos2dLeft, "left", position, classicLvls, "profile", true, false, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						/* generation profile C1 plane */
						var shiftRight = (cornerRad + cornerTail + seam / 2);
						var componentPlaneR = rightPlane;
						componentPlaneR.Origin = rightPlane.PointAt(shiftRight, thickness + glPlOffset, 0);

						var pos2dRight = new Point2d(middleShift, marginB);
						AppendU32LongProfile(componentPlaneR, pos2dRight, "right", position, classicLvls, "profile", false, false, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						/* generation elements outer C */
						foreach (var lvl in classicLvls)
						{
							var plane = rightPlane;
							plane.Origin = rightPlane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-090", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-090", plane));
							AddFasteners("RIVET-3-6", 4);
						}
						/* generation elements plinth and cornice */

						var plancePlinth = rightPlane;
						// Turned like the left profile plane, then placed at thickness + 0.5 along
						// both axes of the unturned frame.
						plancePlinth.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						plancePlinth.Origin = rightPlane.PointAt((thickness + gypsumWallOffset), (thickness + gypsumWallOffset));
						AddPlinth90R(plancePlinth);

						// The cornice flips the turned plinth plane, turns it a quarter back and
						// rises by the wall height along the plinth's Z axis.
						var cornicePlane = plancePlinth;
						cornicePlane.Flip();
						cornicePlane.Rotate((Math.PI / 2), Vector3d.ZAxis);
						cornicePlane.Origin = plancePlinth.PointAt(0, 0, wallHeight);
						AddCornice90L(cornicePlane);


						EdgesTotalLength += (longProfLength * 2);
						break;
					}
				// Mirror of FlatP-OuterC-Closet: connectors only on the right profile's right
				// side, plinth on the unturned plane with the L piece, and cornice with the R
				// piece, which needs the gasket tape added explicitly.
				case "Closet-OuterC-FlatP":
					{
						var fixOffset = thickness + glPlOffset;
						/* generation profile C2 plane */
						var componentPlaneL = rightPlane;
						componentPlaneL.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						componentPlaneL.Origin = rightPlane.PointAt(fixOffset, (cornerRad + cornerTail + seam / 2), 0);

						var pos2dLeft = new Point2d(-middleShift, marginB);
						AppendU32LongProfile(componentPlaneL, pos2dLeft, "left", position, classicLvls, "profile", false, false, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						/* generation profile C1 plane */
						var shiftRight = (cornerRad + cornerTail + seam / 2);
						var componentPlaneR = rightPlane;
						componentPlaneR.Origin = rightPlane.PointAt(shiftRight, thickness + glPlOffset, 0);

						var pos2dRight = new Point2d(middleShift, marginB);
						AppendU32LongProfile(componentPlaneR, pos2dRight, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						/* generation elements outer C */
						foreach (var lvl in classicLvls)
						{
							var plane = rightPlane;
							plane.Origin = rightPlane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-090", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-090", plane));
							AddFasteners("RIVET-3-6", 4);
						}
						/* generation elements plinth and cornice */

						var plancePlinth = rightPlane;
						plancePlinth.Origin = rightPlane.PointAt((thickness + gypsumWallOffset), (thickness + gypsumWallOffset));
						AddPlinth90L(plancePlinth);

						var cornicePlane = plancePlinth;
						cornicePlane.Flip();
						cornicePlane.Rotate((Math.PI / 2), Vector3d.ZAxis);
						cornicePlane.Origin = plancePlinth.PointAt(0, 0, wallHeight);
						AddCornice90R(cornicePlane);
						AddTapes("STRIP-GASKED", 232);

						EdgesTotalLength += (longProfLength * 2);
						break;
					}
				// Only the left outer-corner profile. The empty fastening basis matches neither
				// branch in AppendU32LongProfile, so each fastening level adds only the two
				// hex-head screws; four more rivets are added here.
				case "FlatP-OuterC-UP":
					{
						var fixOffset = thickness + glPlOffset;
						/* generation profile C2 plane */
						var componentPlaneL = rightPlane;
						componentPlaneL.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						componentPlaneL.Origin = rightPlane.PointAt(fixOffset, (cornerRad + cornerTail + seam / 2), 0);

						var pos2dLeft = new Point2d(-middleShift, marginB);
						AppendU32LongProfile(componentPlaneL, pos2dLeft, "left", position, classicLvls, "", true, false, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						AddFasteners("RIVET-3-6", 4);

						EdgesTotalLength += longProfLength;
						break;
					}
				// Only the right outer-corner profile, with the same empty fastening basis and no
				// extra rivets.
				case "UP-OuterC-FlatP":
					{
						/* generation profile C1 plane */
						var shiftRight = (cornerRad + cornerTail + seam / 2);
						var componentPlaneR = rightPlane;
						componentPlaneR.Origin = rightPlane.PointAt(shiftRight, thickness + glPlOffset, 0);

						var pos2dRight = new Point2d(middleShift, marginB);
						AppendU32LongProfile(componentPlaneR, pos2dRight, "right", position, classicLvls, "", false, true, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						EdgesTotalLength += longProfLength;
						break;
					}
				// Unlike the OuterC cases, the left plane's origin moves within its own turned
				// frame. The left profile's fastening levels drive the L fastenings on the
				// unturned right plane, and the backings are the OC type; no tape or edge length
				// is added.
				case "FlatP-OuterS_L-FlatP":
					{
						var fixOffset = thickness + glPlOffset;
						var fixOffsetLeft = -(cornerRad + cornerTail + seam / 2);
						/* generation profile S2 plane */
						var componentPlaneL = rightPlane;
						componentPlaneL.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						componentPlaneL.Origin = componentPlaneL.PointAt(fixOffsetLeft, fixOffset, 0);

						var pos2dLeft = new Point2d(fixOffsetLeft, marginB);
						var profile = AppendU32LongProfile(componentPlaneL, pos2dLeft, "left", position, classicLvls, "profile", true, false, polyProps, ps);


						/* generation profile S1 plane */
						var fixOffsetRigth = (cornerRad + cornerTail + seam / 2);

						var componentPlaneR = rightPlane;
						componentPlaneR.Origin = componentPlaneR.PointAt(fixOffsetRigth, fixOffset, 0);
						AppendFasteningL(rightPlane, profile.GetFastLvlsByProfLength(), polyProps);

						// This variant shortens the right insertion X by the thickness;
						// FlatP-OuterS_R-FlatP instead lengthens the left one.
						var pos2dRigth = new Point2d(fixOffsetRigth - thickness, marginB);
						AppendU32LongProfile(componentPlaneR, pos2dRigth, "right", position, classicLvls, "profile", false, true, polyProps, ps);

						foreach (var lvl in classicLvls)
						{
							var plane = rightPlane;
							plane.Origin = rightPlane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-090", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-OC", plane));
							AddFasteners("RIVET-3-6", 4);
						}

						break;
					}
				// Same steps as FlatP-OuterS_L-FlatP, except that the thickness is added to the
				// left insertion X instead of taken from the right.
				case "FlatP-OuterS_R-FlatP":
					{
						var fixOffset = thickness + glPlOffset;
						var fixOffsetLeft = -(cornerRad + cornerTail + seam / 2);
						/* generation profile S2 plane */
						var componentPlaneL = rightPlane;
						componentPlaneL.Rotate(-(Math.PI / 2), Vector3d.ZAxis);
						componentPlaneL.Origin = componentPlaneL.PointAt(fixOffsetLeft, fixOffset, 0);

						var pos2dLeft = new Point2d(fixOffsetLeft + thickness, marginB);
						var profile = AppendU32LongProfile(componentPlaneL, pos2dLeft, "left", position, classicLvls, "profile", true, false, polyProps, ps);

						/* generation profile S1 plane */
						var fixOffsetRigth = (cornerRad + cornerTail + seam / 2);

						var componentPlaneR = rightPlane;
						componentPlaneR.Origin = componentPlaneR.PointAt(fixOffsetRigth, fixOffset, 0);
						AppendFasteningL(rightPlane, profile.GetFastLvlsByProfLength(), polyProps);

						var pos2dRigth = new Point2d(fixOffsetRigth, marginB);
						AppendU32LongProfile(componentPlaneR, pos2dRigth, "right", position, classicLvls, "profile", false, true, polyProps, ps);


						foreach (var lvl in classicLvls)
						{
							var plane = rightPlane;
							plane.Origin = rightPlane.PointAt((thickness + glPlOffset), (thickness + glPlOffset));

							plane.Transform(Transform.Translation((Vector3d.ZAxis * lvl)));
							PieceElements.Add(new PieceElement("CONNECTOR-090", plane));
							PieceElements.Add(new PieceElement("JOINT-BACKING-OC", plane));
							AddFasteners("RIVET-3-6", 4);
						}

						break;
					}
				// Two profiles on planes built from the node vectors: left along Vector2, right
				// along reversed Vector1, each with Y turned a quarter counter-clockwise. All four
				// OuterAC and OuterOC cases run these same steps.
				case "FlatP-OuterAC_L-FlatP":
					{
						// The offset is 74 less the thickness plus thickness / tan(ang/2): with
						// thickness 12.5 at 90°, tan 45° is 1 and the offset is 74; at 120° it is
						// about 68.72.
						var offsetZ = thickness / Math.Tan(ang / 2);
						var offsetLeft = 74 - thickness + offsetZ;
						var offsetRight = 74 - thickness + offsetZ;

						/* generation Profile Left */
						var sizeParameter = nodeAngle.Vector2;
						var sizeParameter90R = sizeParameter;          //вектор смещения по 
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plLeft = new Plane(nodeAngle.Origin, sizeParameter, sizeParameter90R);
						plLeft.Origin = plLeft.PointAt(offsetLeft,
													   thickness + glPlOffset);
						var pos2dl = new Point2d(offsetLeft, marginB);
						// The left profile gets connectors only on its right side; the right
						// profile gets them only on its left.
						AppendU32LongProfile(plLeft, pos2dl, "left", position, classicLvls, "profile", false, true, polyProps, ps);

						/* generation Profile Right */
						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;          //вектор смещения по 
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plRight = new Plane(nodeAngle.Origin, sizeParameterR, sizeParameterR90R);
						// X is negative because this plane's X axis is reversed Vector1, so the
						// origin moves out along Vector1 itself.
						plRight.Origin = plRight.PointAt(-offsetRight,
														 thickness + glPlOffset);
						var pos2dR = new Point2d(-offsetRight, marginB);
						AppendU32LongProfile(plRight, pos2dR, "right", position, classicLvls, "profile", true, false, polyProps, ps);

						break;
					}
				// Same steps as FlatP-OuterAC_L-FlatP.
				case "FlatP-OuterAC_R-FlatP":
					{
						var offsetZ = thickness / Math.Tan(ang / 2);
						var offsetLeft = 74 - thickness + offsetZ;
						var offsetRight = 74 - thickness + offsetZ;

						/* generation Profile Left */
						var sizeParameter = nodeAngle.Vector2;
						var sizeParameter90R = sizeParameter;          //вектор смещения по 
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plLeft = new Plane(nodeAngle.Origin, sizeParameter, sizeParameter90R);
						plLeft.Origin = plLeft.PointAt(offsetLeft,
													   thickness + glPlOffset);
						var pos2dl = new Point2d(offsetLeft, marginB);
						AppendU32LongProfile(plLeft, pos2dl, "left", position, classicLvls, "profile", false, true, polyProps, ps);

						/* generation Profile Right */
						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;          //вектор смещения по 
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plRight = new Plane(nodeAngle.Origin, sizeParameterR, sizeParameterR90R);
						plRight.Origin = plRight.PointAt(-offsetRight,
														 thickness + glPlOffset);
						var pos2dR = new Point2d(-offsetRight, marginB);
						AppendU32LongProfile(plRight, pos2dR, "right", position, classicLvls, "profile", true, false, polyProps, ps);

						break;
					}
				// Same steps as FlatP-OuterAC_L-FlatP.
				case "FlatP-OuterOC_L-FlatP":
					{
						var offsetZ = thickness / Math.Tan(ang / 2);
						var offsetLeft = 74 - thickness + offsetZ;
						var offsetRight = 74 - thickness + offsetZ;

						/* generation Profile Left */
						var sizeParameter = nodeAngle.Vector2;
						var sizeParameter90R = sizeParameter;          //вектор смещения по 
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plLeft = new Plane(nodeAngle.Origin, sizeParameter, sizeParameter90R);
						plLeft.Origin = plLeft.PointAt(offsetLeft,
													   thickness + glPlOffset);
						var pos2dl = new Point2d(offsetLeft, marginB);
						AppendU32LongProfile(plLeft, pos2dl, "left", position, classicLvls, "profile", false, true, polyProps, ps);

						/* generation Profile Right */
						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;          //вектор смещения по 
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plRight = new Plane(nodeAngle.Origin, sizeParameterR, sizeParameterR90R);
						plRight.Origin = plRight.PointAt(-offsetRight,
														 thickness + glPlOffset);
						var pos2dR = new Point2d(-offsetRight, marginB);
						AppendU32LongProfile(plRight, pos2dR, "right", position, classicLvls, "profile", true, false, polyProps, ps);

						break;
					}
				// Same steps as FlatP-OuterAC_L-FlatP.
				case "FlatP-OuterOC_R-FlatP":
					{
						var offsetZ = thickness / Math.Tan(ang / 2);
						var offsetLeft = 74 - thickness + offsetZ;
						var offsetRight = 74 - thickness + offsetZ;

						/* generation Profile Left */
						var sizeParameter = nodeAngle.Vector2;
						var sizeParameter90R = sizeParameter;          //вектор смещения по 
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plLeft = new Plane(nodeAngle.Origin, sizeParameter, sizeParameter90R);
						plLeft.Origin = plLeft.PointAt(offsetLeft,
													   thickness + glPlOffset);
						var pos2dl = new Point2d(offsetLeft, marginB);
						AppendU32LongProfile(plLeft, pos2dl, "left", position, classicLvls, "profile", false, true, polyProps, ps);

						/* generation Profile Right */
						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;          //вектор смещения по 
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plRight = new Plane(nodeAngle.Origin, sizeParameterR, sizeParameterR90R);
						plRight.Origin = plRight.PointAt(-offsetRight,
														 thickness + glPlOffset);
						var pos2dR = new Point2d(-offsetRight, marginB);
						AppendU32LongProfile(plRight, pos2dR, "right", position, classicLvls, "profile", true, false, polyProps, ps);

						break;
					}
				// Builds the inner corner profile directly, not through AppendU32LongProfile, so
				// no height bracket is placed; connectors and wall fastenings come from
				// AppendInnerCCDandFs.
				case "FlatP-InnerRC_L-FlatP":
					{
						// Custom logic
						var verticalProfileType = "VP-IN-R";

						var slicePlaneLeft = rightPlane;
						// Thickness + 2.5 back along the right plane's X and the same distance out
						// along Y; the profile plane copied from it is then raised by the bottom
						// margin.
						slicePlaneLeft.Origin = rightPlane.PointAt((-(thickness + glPlOffset)), (thickness + glPlOffset));

						var placePlaneVP = slicePlaneLeft;
						placePlaneVP.Origin = placePlaneVP.PointAt(0, 0, marginB);

						var insertionPosition = new Point2d(0, marginB);
						var profile = new VerticalProfile(verticalProfileType, "L", longProfLength, placePlaneVP, this.AxisName.ID, insertionPosition, ps.Profiles[VerticalProfileType.Default]);
						VerticalProfiles.Add(profile);

						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						var wallFastLvls = profile.GetFastLvlsByProfLength();

						// The unraised slice plane is passed, because that method sets every
						// connector and fastening height outright.
						AppendInnerCCDandFs(slicePlaneLeft, position, classicLvls, wallFastLvls, "left");
						AddFasteners("RIVET-3-6", 1);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Differs from InnerRC_L in the profile type, in a quarter turn of the profile
				// plane about its origin before it is raised, and in the right-hand spacing in
				// AppendInnerCCDandFs.
				case "FlatP-InnerRC_R-FlatP":
					{
						// Custom logic
						var verticalProfileType = "VP-IN-L";
						var slicePlaneLeft = rightPlane;
						slicePlaneLeft.Origin = rightPlane.PointAt((-(thickness + glPlOffset)),
																   (thickness + glPlOffset));


						var placePlaneVP = slicePlaneLeft;
						placePlaneVP.Rotate((Math.PI / 2), Vector3d.ZAxis);
						placePlaneVP.Origin = slicePlaneLeft.PointAt(0, 0, marginB);

						var insertionPosition = new Point2d(0, marginB);
						var profile = new VerticalProfile(verticalProfileType, "L", longProfLength, placePlaneVP, this.AxisName.ID, insertionPosition, ps.Profiles[VerticalProfileType.Default]);
						VerticalProfiles.Add(profile);

						AddTapes("D-SIDED-ADH-TAPE", longProfLength);

						var wallFastLvls = profile.GetFastLvlsByProfLength();

						AppendInnerCCDandFs(slicePlaneLeft, position, classicLvls, wallFastLvls, "right");
						AddFasteners("RIVET-3-6", 1);
						EdgesTotalLength += longProfLength;
						break;
					}
				// Inner angled corner: the profile along Vector2 sits half a seam from the node,
				// and the one along reversed Vector1 sits at −43 + right.
				case "FlatP-InnerAC_L-FlatP":
					{
						/* create profile*/
						var ang1 = Math.Sin((ang - (Math.PI / 2))) * thickness;
						// With thickness 12.5 and ang 120°, ang1 is 12.5 × sin 30° = 6.25 and
						// right is 6.25 / sin 60° ≈ 7.22, so the left profile sits at about
						// −35.78.
						var right = (thickness - ang1) / (Math.Sin(Math.PI - ang));

						var pos2dR = new Point2d(seam / 2, marginB);
						var sizeParameter = nodeAngle.Vector2;
						var sizeParameter90R = sizeParameter;
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plane = new Plane(nodeAngle.Origin,
											   sizeParameter,
											   sizeParameter90R);
						plane.Origin = plane.PointAt(seam / 2,
													 thickness + glPlOffset);


						var pos2dL = new Point2d(-43 + right, marginB);

						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						var plaLeft = new Plane(nodeAngle.Origin,
												 sizeParameterR,
												 sizeParameterR90R);
						plaLeft.Origin = plaLeft.PointAt(-43 + right,
														thickness + glPlOffset);

						AppendU32LongProfile(plane, pos2dR, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AppendU32LongProfile(plaLeft, pos2dL, "left", position, classicLvls, "profile", true, false, polyProps, ps);

						// Two profiles are placed, but the long length is added only once.
						EdgesTotalLength += longProfLength;
						break;
					}
				// Mirror of the L variant: the Vector2 profile moves to 43 − right and the
				// reversed-Vector1 profile to minus half a seam.
				case "FlatP-InnerAC_R-FlatP":
					{
						var ang1 = Math.Sin((ang - (Math.PI / 2))) * thickness;
						var right = (thickness - ang1) / (Math.Sin(Math.PI - ang));
						var pos2dR = new Point2d(43 - right, marginB);
						var pos2dL = new Point2d(-(seam / 2), marginB);
						var sizeParameter = nodeAngle.Vector2;
						//размер угла нормали
						var sizeParameter90R = sizeParameter;
						//вектор смещения по нормали
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//левая нормаль
						var plane = new Plane(nodeAngle.Origin,
											   sizeParameter,
											   sizeParameter90R);

						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//ноомаль Правая
						var plaLeft = new Plane(nodeAngle.Origin,
												 sizeParameterR,
												 sizeParameterR90R);

						plaLeft.Origin = plaLeft.PointAt((-(seam / 2)),
														   thickness + glPlOffset);
						plane.Origin = plane.PointAt(43 - right,
												thickness + glPlOffset);
						//добавление профиля
						AppendU32LongProfile(plane, pos2dR, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AppendU32LongProfile(plaLeft, pos2dL, "left", position, classicLvls, "profile", true, false, polyProps, ps);

						EdgesTotalLength += longProfLength;
						break;
					}
				// −(43 − right) is the same point as −43 + right in FlatP-InnerAC_L-FlatP, so the
				// two cases give the same positions.
				case "FlatP-InnerOC_L-FlatP":
					{
						var ang1 = Math.Sin((ang - (Math.PI / 2))) * thickness;
						var right = (thickness - ang1) / (Math.Sin(Math.PI - ang));
						var pos2dR = new Point2d(seam / 2, marginB);
						var pos2dL = new Point2d(-43 + right, marginB);
						var sizeParameter = nodeAngle.Vector2;
						//размер угла нормали
						var sizeParameter90R = sizeParameter;
						//вектор смещения по нормали
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//левая нормаль
						var plane = new Plane(nodeAngle.Origin,
											   sizeParameter,
											   sizeParameter90R);

						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//ноомаль Правая
						var plaLeft = new Plane(nodeAngle.Origin,
												 sizeParameterR,
												 sizeParameterR90R);

						plaLeft.Origin = plaLeft.PointAt((-(43 - right)),
														   thickness + glPlOffset);
						plane.Origin = plane.PointAt((seam / 2),
												thickness + glPlOffset);
						//добавление профиля
						AppendU32LongProfile(plane, pos2dR, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AppendU32LongProfile(plaLeft, pos2dL, "left", position, classicLvls, "profile", true, false, polyProps, ps);

						EdgesTotalLength += longProfLength;
						break;
					}
				// Gives the same positions as FlatP-InnerAC_R-FlatP.
				case "FlatP-InnerOC_R-FlatP":
					{
						var ang1 = Math.Sin((ang - (Math.PI / 2))) * thickness;
						var right = (thickness - ang1) / (Math.Sin(Math.PI - ang));
						var pos2dR = new Point2d(43 - right, marginB);
						var pos2dL = new Point2d(-(seam / 2), marginB);
						var sizeParameter = nodeAngle.Vector2;
						//размер угла нормали
						var sizeParameter90R = sizeParameter;
						//вектор смещения по нормали
						sizeParameter90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//левая нормаль
						var plane = new Plane(nodeAngle.Origin,
											   sizeParameter,
											   sizeParameter90R);

						var sizeParameterR = nodeAngle.Vector1;
						sizeParameterR.Reverse();
						var sizeParameterR90R = sizeParameterR;
						sizeParameterR90R.Rotate((Math.PI / 2), Vector3d.ZAxis);
						//ноомаль Правая
						var plaLeft = new Plane(nodeAngle.Origin,
												 sizeParameterR,
												 sizeParameterR90R);

						plaLeft.Origin = plaLeft.PointAt((-(seam / 2)),
														   thickness + glPlOffset);
						plane.Origin = plane.PointAt(43 - right,
												thickness + glPlOffset);
						//добавление профиля
						AppendU32LongProfile(plane, pos2dR, "right", position, classicLvls, "profile", false, true, polyProps, ps);
						AppendU32LongProfile(plaLeft, pos2dL, "left", position, classicLvls, "profile", true, false, polyProps, ps);

						EdgesTotalLength += longProfLength;
						break;
					}
				#endregion
				#region Start-Middle
				// Profile plane turned a quarter about its origin, then placed in the unturned
				// right plane's frame at thickness + 2.5 back along X and 50 plus half a seam
				// along Y; connectors on its left side only.
				case "FlatP-InnerC-Glass":
					{
						var offestLeft = -(thickness + glPlOffset);
						var slicePlaneLeft = rightPlane;
						slicePlaneLeft.Rotate(Math.PI / 2, Vector3d.ZAxis);
						slicePlaneLeft.Origin = rightPlane.PointAt(offestLeft, (50 + seam / 2), 0);

						var pos2d = new Point2d(0, marginB);
						AppendU32LongProfile(slicePlaneLeft, pos2d, "left", position, classicLvls, "wall", true, false, polyProps, ps);

						EdgesTotalLength += longProfLength;
						break;
					}
				// Profile 50 plus half a seam back along the right plane's X, with connectors on
				// its right side only.
				case "Glass-InnerC-FlatP":
					{
						var offestLeft = (-50 - seam / 2);
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offestLeft, thickness + glPlOffset, 0);
						var pos2d = new Point2d(0, marginB);

						AppendU32LongProfile(profPlane, pos2d, "right", position, classicLvls, "wall", false, true, polyProps, ps);

						EdgesTotalLength += longProfLength;
						break;
					}
				// Turned profile placed thickness + 2.5 back along X and at thickness − 43 along Y
				// in the unturned frame; no tape or edge length.
				case "FlatP-InnerC-Closet":
					{
						var offestLeft = -43;
						var profPlane = rightPlane;
						profPlane.Rotate((Math.PI / 2), Vector3d.ZAxis);
						profPlane.Origin = rightPlane.PointAt(-(thickness + glPlOffset), (offestLeft + thickness), 0);
						var pos2d = new Point2d(offestLeft, marginB);

						AppendU32LongProfile(profPlane, pos2d, "left", position, classicLvls, "wall", true, false, polyProps, ps);

						break;
					}
				// Profile at 43 less the thickness along X, while its insertion X stays 43; no
				// tape or edge length.
				case "Closet-InnerC-FlatP":
					{
						var offsetFrom = 43;
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt((offsetFrom - thickness), (thickness + glPlOffset), 0);
						var pos2d = new Point2d(offsetFrom, marginB);

						AppendU32LongProfile(profPlane, pos2d, "right", position, classicLvls, "wall", false, true, polyProps, ps);

						break;
					}
				// PanelMid and Seam place the same centred profile with connectors on both sides;
				// only Seam adds tape and edge length.
				case "PanelMid":
					{
						var offestLeft = (0);
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offestLeft, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offestLeft, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, true, polyProps, ps);

						break;
					}
				case "Seam":
					{
						var offestLeft = (0);
						var profPlane = rightPlane;
						profPlane.Origin = rightPlane.PointAt(offestLeft, thickness + glPlOffset, 0);
						var pos2d = new Point2d(offestLeft, marginB);

						AppendU32LongProfile(profPlane, pos2d, "center", position, classicLvls, "wall", true, true, polyProps, ps);
						AddTapes("D-SIDED-ADH-TAPE", longProfLength);
						EdgesTotalLength += longProfLength;
						break;
					}

				#endregion

				// U profile built directly, with a centred bracket, a U-104 fastening at each of
				// the profile's fastening levels, and U floor and ceiling pieces at thickness +
				// 0.5 from the node; no CD connectors are placed.
				case "UType":
					{
						var verticalProfileType = "VP-CO-104-23-U";

						var offsetFrom = 0;
						var plane = rightPlane;
						plane.Origin = plane.PointAt((offsetFrom), (thickness + glPlOffset), 0);

						AddBracket(plane, marginB, "center");

						var placePlaneVP = plane;
						placePlaneVP.Origin = placePlaneVP.PointAt(offsetFrom, 0, marginB);

						var insertionPosition = new Point2d(offsetFrom, marginB);
						var profile = new VerticalProfile(verticalProfileType, "L", longProfLength, placePlaneVP, this.AxisName.ID, insertionPosition, ps.Profiles[VerticalProfileType.Default]);
						VerticalProfiles.Add(profile);

						// Each fastening level adds one U-104 fastening with two dowels, washers
						// and pan-head screws and two hex-head screws.
						foreach (var wallFastLvl in profile.GetFastLvlsByProfLength())
						{
							Plane wallFastPlane = plane;
							// Fastening height is added to the bracket-level plane origin, which
							// has not been raised by the margin.
							wallFastPlane.Origin = plane.Origin + Vector3d.ZAxis * wallFastLvl;
							PieceElements.Add(new PieceElement("FASTENING-U-104", wallFastPlane));

							var count = 2;

							AddFasteners("GYPSUM-DOWEL", count);
							AddFasteners("WASHER-5", count);
							AddFasteners("SCREW-PAN-HEAD", count);
							AddFasteners("SCREW-HEX-HEAD", 2);
						}

						var bottomFLPlane = rightPlane;
						bottomFLPlane.Origin = rightPlane.PointAt(0, (thickness + gypsumWallOffset));
						PieceElements.Add(new PieceElement("FLOOR-CEILING-180-U", bottomFLPlane));
						AddFasteners("SCREW-CALC-SUL-FL", 2);

						// The ceiling piece is the floor plane raised by the wall height and
						// turned half a turn about its own Y axis.
						var topFLPlane = bottomFLPlane;
						topFLPlane.Origin = bottomFLPlane.PointAt(0, 0, wallHeight);
						topFLPlane.Rotate(Math.PI, topFLPlane.YAxis);
						PieceElements.Add(new PieceElement("FLOOR-CEILING-180-U", topFLPlane));
						AddFasteners("SCREW-CALC-SUL-FL", 2);
						AddTapes("STRIP-GASKED", 298);

						// Uses the number of vertical sizes rather than a profile length: with
						// three sizes it adds 104 × 3 − 1 = 311.
						EdgesTotalLength += ((104 * polyProps.VSizes.Count) - 1);
						break;
					}
			}
		}

		#region GetPlane
		/// <summary>
		/// Plane at the node origin whose X axis is Vector1 reversed and whose Y axis is that
		/// turned a quarter counter-clockwise about world Z. Throws when the origin is unset;
		/// returns Plane.Unset when Vector1 is unset or zero, whatever Vector2 is.
		/// </summary>
		private Plane GetLeftPlane(NodeAngle nodeAngle)
		{
			if (nodeAngle.Origin == Point3d.Unset)
			{
				throw new Exception("Базовая точка Plane не определена!");
			}

			bool isValidVector1 = false;
			bool isValidVector2 = false;

			if (nodeAngle.Vector1 != Vector3d.Unset && nodeAngle.Vector1 != Vector3d.Zero)
			{
				isValidVector1 = true;
			}

			if (nodeAngle.Vector2 != Vector3d.Unset && nodeAngle.Vector2 != Vector3d.Zero)
			{
				isValidVector2 = true;
			}

			if (!isValidVector1 && !isValidVector2)
			{
				return Plane.Unset;
			}
			else if (!isValidVector1)
			{
				return Plane.Unset;
			}

			var originPoint = nodeAngle.Origin;

			var sizeParameter = nodeAngle.Vector1;
			sizeParameter.Reverse();

			var sizeParameter90D = sizeParameter;
			sizeParameter90D.Rotate((Math.PI / 2), Vector3d.ZAxis);

			var pl = new Plane(originPoint, sizeParameter, sizeParameter90D);

			return pl;
		}

		/// <summary>
		/// Same construction from Vector2 without reversing it: X along Vector2, Y a quarter turn
		/// counter-clockwise from it. Returns Plane.Unset when Vector2 is unset or zero, after the
		/// origin check.
		/// </summary>
		private Plane GetRightPlane(NodeAngle nodeAngle)
		{
			if (nodeAngle.Origin == Point3d.Unset)
			{
				throw new Exception("Базовая точка Plane не определена!");
			}

			bool isValidVector1 = false;
			bool isValidVector2 = false;

			if (nodeAngle.Vector1 != Vector3d.Unset && nodeAngle.Vector1 != Vector3d.Zero)
			{
				isValidVector1 = true;
			}

			if (nodeAngle.Vector2 != Vector3d.Unset && nodeAngle.Vector2 != Vector3d.Zero)
			{
				isValidVector2 = true;
			}

			if (!isValidVector1 && !isValidVector2)
			{
				return Plane.Unset;
			}
			else if (!isValidVector2)
			{
				return Plane.Unset;
			}

			var originPoint = nodeAngle.Origin;

			var sizeParameter = nodeAngle.Vector2;

			var sizeParameter90D = sizeParameter;
			sizeParameter90D.Rotate((Math.PI / 2), Vector3d.ZAxis);

			var pl = new Plane(originPoint, sizeParameter, sizeParameter90D);

			return pl;
		}

		/// <summary>
		/// Moves the node origin along Vector1 (left) or Vector2 (right) by roundCShelf plus half a
		/// seam, builds a plane whose X follows that vector, reversed for the left, and shifts the
		/// origin along the new Y by thickness + offset. With shelf 120 and seam 4 the base point
		/// is 122 from the node.
		/// </summary>
		public static Plane GetRouncCPlane(NodeAngle nodeAngle,
										   double thickness,
										   double offset,
										   double seam,
										   double roundCShelf,
										   bool left)
		{
			var basePoint = nodeAngle.Origin;
			Vector3d direction;

			if (left)
			{
				direction = nodeAngle.Vector1;
			}
			else
			{
				direction = nodeAngle.Vector2;
			}

			// Unitizing makes the shift a true distance whatever the vector's length.
			direction.Unitize();
			basePoint.Transform(Transform.Translation(direction * (roundCShelf + (seam / 2))));

			if (left)
			{
				// Reversing for the left side makes its X axis point back toward the node, as the
				// right side's X points away along Vector2.
				direction.Reverse();
			}

			var tempVector = direction;
			tempVector.Rotate((Math.PI / 2), Vector3d.ZAxis);

			var pl = new Plane(basePoint,
							   direction,
							   tempVector);
			pl.Origin = pl.PointAt(0, (thickness + offset));

			return pl;
		}

		/// <summary>
		/// Turns Vector2 by half the node angle to reach the bisector and then a further 45°, uses
		/// that as Y and its clockwise quarter turn as X. For a 90° corner with Vector1 a
		/// counter-clockwise quarter turn from Vector2, X ends up along Vector2 and Y along
		/// Vector1.
		/// </summary>
		public static Plane GetMiddlePlane(NodeAngle value)
		{
			var angle = Vector3d.VectorAngle(value.Vector2,
											 value.Vector1,
											 Vector3d.ZAxis);
			var sizeParameter = value.Vector2;

			sizeParameter.Rotate((angle / 2), Vector3d.ZAxis);
			sizeParameter.Rotate((Math.PI / 4), Vector3d.ZAxis);

			var sizeParameter90D = sizeParameter;
			sizeParameter90D.Rotate((Math.PI / -2), Vector3d.ZAxis);

			var plane = new Plane(value.Origin,
								  sizeParameter90D,
								  sizeParameter);

			return plane;
		}

		#endregion

		#region Appenders
		/// <summary>
		/// Adds the left 90 floor piece with two screws and a connector 184 along its X, with both
		/// connector axes reversed. The four plinth and cornice helpers differ only in piece name
		/// and the sign of that 184, except that AddCornice90L also adds gasket tape.
		/// </summary>
		private void AddPlinth90L(Plane plinthPlane)
		{
			PieceElements.Add(new PieceElement("FLOOR-CEILING-090-L", plinthPlane));
			AddFasteners("SCREW-CALC-SUL-FL", 2);

			var connectorPlane = new Plane(plinthPlane.PointAt(184, 1, 1),
											-plinthPlane.XAxis,
											-plinthPlane.YAxis);
			PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connectorPlane));
		}

		private void AddCornice90R(Plane cornicePlane)
		{
			PieceElements.Add(new PieceElement("FLOOR-CEILING-090-R", cornicePlane));
			AddFasteners("SCREW-CALC-SUL-FL", 2);

			var connectorPlane = new Plane(cornicePlane.PointAt(-184, 1, 1),
											-cornicePlane.XAxis,
											-cornicePlane.YAxis);
			PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connectorPlane));
		}

		private void AddPlinth90R(Plane plinthPlane)
		{
			PieceElements.Add(new PieceElement("FLOOR-CEILING-090-R", plinthPlane));
			AddFasteners("SCREW-CALC-SUL-FL", 2);

			var connectorPlane = new Plane(plinthPlane.PointAt(-184, 1, 1),
											-plinthPlane.XAxis,
											-plinthPlane.YAxis);
			PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connectorPlane));
		}

		private void AddCornice90L(Plane cornicePlane)
		{
			PieceElements.Add(new PieceElement("FLOOR-CEILING-090-L", cornicePlane));
			AddFasteners("SCREW-CALC-SUL-FL", 2);
			AddTapes("STRIP-GASKED", 232);

			var connectorPlane = new Plane(cornicePlane.PointAt(184, 1, 1),
											-cornicePlane.XAxis,
											-cornicePlane.YAxis);
			PieceElements.Add(new PieceElement("CONNECTOR-FL-CE", connectorPlane));
		}

		/// <summary>
		/// Places one corner profile whose type, insertion X and connector side follow orientation;
		/// a value other than left or right leaves the type empty and the connector orientation
		/// Undefine. Adds connector rows and a 90 backing with four rivets at each level, a wall
		/// fastening per profile fastening level, then two rivets and two wooden plates once.
		/// </summary>
		private void AppendGlPlCorProfile(Plane plane,
										  double xShift2d,
										  double cornerUnrollLength,
										  string orientation,
										  double position,
										  List<double> cdLvls,
										  PolyProps polyProps,
										  ProjectSettings ps)
		{
			#region data
			var wallHeight = polyProps.Height;
			var verticalProfileType = string.Empty;
			#endregion

			var marginB = ps.Profiles[VerticalProfileType.Default]
									  .MarginBottom;

			// The profile plane is xShift2d along the plane's X and raised by the bottom margin.
			var pl1 = plane;
			pl1.Origin = plane.PointAt((xShift2d), 0, marginB);

			var pl3 = plane;

			// For the left side the backing plane is turned a quarter about its origin; it stays
			// at the unshifted plane origin, and only its Z changes per level.
			var fasteningConnectorPlane = plane;
			var connectorHeight = 24;
			var connectorOrientation = ConnectorOrientation.Undefine;

			var longProfileLength = ChooseProfileHeight(wallHeight, "L", false);


			var pos2d = new Point2d(0, marginB);


			switch (orientation)
			{
				case "left":
					verticalProfileType = "VP-OU-CON-090-L";
					pos2d.X = -(cornerUnrollLength);
					connectorOrientation = ConnectorOrientation.Left;
					fasteningConnectorPlane.Rotate((Math.PI / 2), Vector3d.ZAxis);
					break;
				case "right":
					verticalProfileType = "VP-OU-CON-090-R";
					pos2d.X = (cornerUnrollLength);
					connectorOrientation = ConnectorOrientation.Right;
					break;
			}

			var profile = new VerticalProfile(verticalProfileType, "L", longProfileLength, pl1, this.AxisName.ID, pos2d, ps.Profiles[VerticalProfileType.Default]);
			VerticalProfiles.Add(profile);

			// pl3 first serves the connector rows at the shifted X on the base level, then is
			// rebuilt for each fastening below.
			pl3.Origin = plane.PointAt((xShift2d), 0, 0);
			AddConnectorCD(position, pl3, cdLvls, connectorOrientation);

			foreach (var lvl in cdLvls)
			{
				// OriginZ sets the height outright, so these levels do not add to the plane's own
				// height.
				fasteningConnectorPlane.OriginZ = lvl;
				PieceElements.Add(new PieceElement("JOINT-BACKING-090", fasteningConnectorPlane));
				AddFasteners("RIVET-3-6", 4);
			}

			// Logic generates master anchors
			foreach (var wallFastLvl in profile.GetFastLvlsByProfLength())
			{
				switch (orientation)
				{
					case "left":
						// The fastening is 16 to the side of the profile plane and 24 out, with
						// its X along the profile's Z axis, reversed for the right.
						pl3 = new Plane(pl1.PointAt(-16, connectorHeight, 0),
									pl1.ZAxis,
									pl1.YAxis);
						break;
					case "right":
						pl3 = new Plane(pl1.PointAt(16, connectorHeight, 0),
									-pl1.ZAxis,
									pl1.YAxis);
						break;
				}

				// With an orientation other than left or right, pl3 keeps its last value and only
				// its height changes.
				pl3.OriginZ = wallFastLvl;

				PieceElements.Add(new PieceElement(profile.Parameters.WallFasteningType, pl3));
				AddFasteners("GYPSUM-DOWEL", 1);
				AddFasteners("WASHER-5", 1);
				AddFasteners("SCREW-PAN-HEAD", 1);
				AddFasteners("SCREW-HEX-HEAD", 1);
			}

			AddFasteners("RIVET-3-6", 2);
			AddFasteners("WOODEN-PLATE", 2);
		}

		/// <summary>
		/// Builds two planes beside an inner corner profile and reuses them for every level: a left
		/// and a right CD connector with four hex-head screws at each connector level, then two
		/// type-A fastenings with two of each fastener at each wall fastening level.
		/// </summary>
		private void AppendInnerCCDandFs(Plane plane,
										 double position,
										 List<double> cdLvls,
										 List<double> wallFastLvls,
										 string orientation)
		{


			var connectorHeartDistance = 0.0;
			var fastDistance = 0.0;
			var connectorHeight = 24;

			// 'left' puts the two planes 13.5 and 40.1 from the base plane, 'right' swaps the two
			// distances, and any other value leaves both at 0.
			switch (orientation)
			{
				case "left":
					connectorHeartDistance = 13.5;
					fastDistance = 40.1;
					break;
				case "right":
					connectorHeartDistance = 40.1;
					fastDistance = 13.5;
					break;
			}

			// One plane sits 24 back along X and offset along −Y, the other offset along X and 24
			// out along Y, with their X axes along the base Z axis and its reverse.
			var pl1 = new Plane(plane.PointAt(-connectorHeight, -connectorHeartDistance, 0),
								 plane.ZAxis,
								 -plane.XAxis);
			var pl3 = new Plane(plane.PointAt(fastDistance, connectorHeight, 0),
								 -plane.ZAxis,
								 plane.YAxis);


			foreach (var lvl in cdLvls)
			{
				// Setting OriginZ keeps the horizontal position and replaces the height, which is
				// why the same two planes serve every level.
				pl1.OriginZ = lvl;
				pl3.OriginZ = lvl;
				PieceElements.Add(new ConnectorCD(pl1,
												  position,
												  ConnectorOrientation.Left));
				PieceElements.Add(new ConnectorCD(pl3,
												  position,
												  ConnectorOrientation.Right));
				AddFasteners("SCREW-HEX-HEAD", 4);
			}

			foreach (var wallFastLvl in wallFastLvls)
			{
				pl1.OriginZ = wallFastLvl;
				pl3.OriginZ = wallFastLvl;
				PieceElements.Add(new PieceElement("FASTENING-A", pl1));
				PieceElements.Add(new PieceElement("FASTENING-A", pl3));
				AddFasteners("GYPSUM-DOWEL", 2);
				AddFasteners("WASHER-5", 2);
				AddFasteners("SCREW-PAN-HEAD", 2);
				AddFasteners("SCREW-HEX-HEAD", 2);
			}
		}

		/// <summary>
		/// Places an L fastening at each level, thickness + 2.5 + 33 along both axes of grPlane and
		/// raised by the level from its origin, with two dowels, two pan-head screws and one
		/// hex-head screw each. With thickness 12.5 the offset is 48 in X and Y.
		/// </summary>
		private void AppendFasteningL(Plane grPlane, List<double> wallFastLvls, PolyProps pp)
		{
			var off = (pp.Thickness + 2.5 + 33d);
			foreach (var lvl in wallFastLvls)
			{
				var plane = grPlane;
				plane.Origin = plane.PointAt(off, off, lvl);
				PieceElements.Add(new PieceElement("FASTENING-L", plane));
				AddFasteners("GYPSUM-DOWEL", 2);
				AddFasteners("SCREW-PAN-HEAD", 2);
				AddFasteners("SCREW-HEX-HEAD", 1);
			}
		}

		/// <summary>
		/// Adds a height bracket, then a long U32 profile raised by the bottom margin, and walks
		/// the profile's own fastening levels to place wall fastenings and count fasteners by
		/// fastBasis. leftCCD and rightCCD add CD connector rows on the unraised base plane; one
		/// rivet is counted per call. The profile is returned so callers can reuse its fastening
		/// levels.
		/// </summary>
		private VerticalProfile AppendU32LongProfile(Plane basePlane,
													 Point2d position2d,
													 string bracketPosition,
													 double position,
													 List<double> cdLvls,
													 string fastBasis,
													 bool leftCCD,
													 bool rightCCD,
													 PolyProps polyProps,
													 ProjectSettings ps)
		{
			#region data
			var wallHeight = polyProps.Height;
			#endregion

			var marginB = ps.Profiles[VerticalProfileType.Default]
									  .MarginBottom;

			AddBracket(basePlane, marginB, bracketPosition);

			// profPlane is a copy, so raising it leaves basePlane at the height used for the
			// fastenings and connectors.
			var profPlane = basePlane;
			profPlane.Origin += Vector3d.ZAxis * marginB;

			var profLength = ChooseProfileHeight(wallHeight, "L", false);
			var profile = new VerticalProfile("VP-CO-032-23-U", "L", profLength, profPlane, this.AxisName.ID, position2d, ps.Profiles[VerticalProfileType.Default]);
			VerticalProfiles.Add(profile);

			foreach (var wallFastLvl in profile.GetFastLvlsByProfLength())
			{
				var wallFastPlane = basePlane;
				// Fastening heights are added to the unraised base plane, not to the profile
				// plane.
				wallFastPlane.Origin = basePlane.Origin + Vector3d.ZAxis * wallFastLvl;

				PieceElements.Add(new PieceElement(profile.Parameters.WallFasteningType, wallFastPlane));

				// 'wall' adds a dowel, washer and pan-head screw, 'profile' only a washer, and any
				// other value nothing; the two hex-head screws below are added in every case.
				switch (fastBasis)
				{
					case "wall":
						// Each fastening level adds one of each item, as on the short profile.
						AddFasteners("GYPSUM-DOWEL", 1);
						AddFasteners("WASHER-5", 1);
						AddFasteners("SCREW-PAN-HEAD", 1);
						break;
					case "profile":
						AddFasteners("WASHER-5", 1);
						break;
				}

				AddFasteners("SCREW-HEX-HEAD", 2);
			}

			if (leftCCD)
			{
				AddConnectorCD(position, basePlane, cdLvls, ConnectorOrientation.Left);
			}
			if (rightCCD)
			{
				AddConnectorCD(position, basePlane, cdLvls, ConnectorOrientation.Right);
			}

			AddFasteners("RIVET-3-6", 1);

			return profile;
		}

		/// <summary>
		/// Places a short U32 profile on the given plane with no bracket and no connectors. Each
		/// fastening level gets a wall fastening, one dowel, washer and pan-head screw and two
		/// hex-head screws, and one rivet is counted per call.
		/// </summary>
		private void AppendU32ShortProfile(Plane plane, Point2d shortProfPos2d, PolyProps pp, ProjectSettings ps)
		{
			var shortProfileLength = ChooseProfileHeight(pp.Height, "S", false);
			var verticalProfileType = "VP-CO-032-23-U";
			var mz = shortProfPos2d.Y;

			var profile = new VerticalProfile(verticalProfileType, "S", shortProfileLength, plane, this.AxisName.ID, shortProfPos2d, ps.Profiles[VerticalProfileType.Default]);
			VerticalProfiles.Add(profile);

			foreach (var wallFastLvl in profile.GetFastLvlsByProfLength())
			{
				var wallFastPlane = plane;
				var fastPlaneOriginCopy = wallFastPlane.Origin;
				// The insertion Y serves as an absolute base height: each fastening's Z becomes
				// that value plus the level, whatever the plane's own height. With Y 2207 and a
				// level of 100 the fastening sits at Z 2307.
				fastPlaneOriginCopy.Z = mz + wallFastLvl;
				wallFastPlane.Origin = fastPlaneOriginCopy;

				PieceElements.Add(new PieceElement(profile.Parameters.WallFasteningType, wallFastPlane));

				AddFasteners("GYPSUM-DOWEL", 1);
				AddFasteners("WASHER-5", 1);
				AddFasteners("SCREW-PAN-HEAD", 1);
				AddFasteners("SCREW-HEX-HEAD", 2);
			}

			AddFasteners("RIVET-3-6", 1);
		}
		#endregion

		/// <summary>
		/// Определяет высоту профиля в зависимости от высоты стены, и округляет под заданный шаг
		/// </summary>
		/// <param name="wallHeight">Высота стены</param>
		/// <param name="type">Сокращенный тип: L-длинный, S-короткий</param>
		/// <returns>Высота профиля</returns>
		private double ChooseProfileHeight(double wallHeight, string type, bool round)
		{
			var result = 0.0;

			// L subtracts 40 and S subtracts 2221.5 from the wall height; any other type stays 0.
			// Rounding up happens only when round is true, which no call here passes.
			switch (type)
			{
				case "L":
					result = wallHeight - 40;
					break;
				case "S":
					result = wallHeight - 2221.5d;
					break;
			}

			if (round)
			{
				result = Math.Ceiling(result);
			}

			// Results under 100 become 0, so a 2300 wall gives 2260 for L but 0 for S, where the
			// raw value is 78.5.
			if (result >= 100)
			{
				return result;
			}
			return 0.0;
		}

		/// <summary>
		/// Places a height bracket 11.5 along the plane's Y and at marginBottom along its Z,
		/// shifted 40 along X, negative for 'left' and positive for 'right'; 'center' and any other
		/// value give no shift.
		/// </summary>
		private void AddBracket(Plane plane, double marginBottom, string shift)
		{
			var pl = plane;
			var offset = 0.0;

			switch (shift)
			{
				case "left":
					offset = -40;
					break;
				case "right":
					offset = 40;
					break;
				case "center":
					break;

			}

			var aj = 11.5;

			pl.Origin = pl.PointAt(offset, aj, marginBottom);

			PieceElements.Add(new PieceElement("HEIGHT-ADJ-BRACKET", pl));
		}

		/// <summary>
		/// For each level places a CD connector 24 along the profile plane's Y and at the level
		/// along its Z, 16 along X with its X axis on the reversed plane Z, or for Left −16 with X
		/// on the plane Z. Each connector adds two hex-head and two drywall screws; Undefine uses
		/// the non-Left placement.
		/// </summary>
		private void AddConnectorCD(double position,
									Plane profilePlane,
									List<double> lvls,
									ConnectorOrientation orientation)
		{
			var width = 32;
			var height = 23;

			var heightOffset = height + 1;

			var tempWidthPoint = width / 2;
			var dir = -profilePlane.ZAxis;
			var dirV = profilePlane.YAxis;

			if (orientation == ConnectorOrientation.Left)
			{
				tempWidthPoint = -width / 2;
				dir = profilePlane.ZAxis;
			}

			foreach (var lvl in lvls)
			{
				var conCD = new ConnectorCD(new Plane(profilePlane.PointAt(tempWidthPoint, heightOffset, lvl), dir, dirV), position, orientation);
				PieceElements.Add(conCD);
				AddFasteners("SCREW-HEX-HEAD", 2);
				AddFasteners("SCREW-DRYWALL", 2);
			}
		}

		/// <summary>
		/// A missing name reads as 0 through TryGetValue, so the first call creates the entry and
		/// later calls add to it; a negative count subtracts.
		/// </summary>
		private void AddFasteners(string name, int count)
		{
			this.Fasteners.TryGetValue(name, out int currentCount);
			this.Fasteners[name] = currentCount + count;
		}

		/// <summary>
		/// Same accumulation for tape lengths, keyed by tape name.
		/// </summary>
		private void AddTapes(string name, double length)
		{
			this.Tapes.TryGetValue(name, out double currentCount);
			this.Tapes[name] = currentCount + length;
		}
	}
}
