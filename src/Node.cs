/*
 * Describes one junction point on a red line between two neighbouring segments and works out how
 * each adjoining edge is fitted there. The constructor stores the corner type, angle, direction
 * and position, then builds the Axis, flagging a break unless the junction is coaxial or a rounded
 * outer right corner. The caller then assigns the segment and bend types on both sides and calls
 * SetParameters. That method reads sizes from PolyProps and walks a decision tree over segment
 * pair, corner type, rounding and direction, filling LeftEdgeSettings, RightEdgeSettings,
 * SupportGroupId and IsValid. Every edge setting is built by BuildSettingsLeft or
 * BuildSettingsRight, which turn an "inside"/"outside" word into a mirrored HookSide.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Net.Http.Headers;
using EvroNo.Kernel;
using EvroNo.Kernel.Segments;
using EvroNo.Hooks;
namespace EvroNo
{
    /// <summary>
    /// Определяет угол ноды, которая является точкой пересечения внутренних полигонов
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="axisName"></param>
        /// <param name="type"></param>
        /// <param name="nodeAngle"></param>
        /// <param name="direction"></param>
        /// <param name="position"></param>
        /// <param name="isPossiblyRounded"></param>
        public Node(AxisName axisName, NodeType type, NodeAngle nodeAngle, NodeDirection direction, double position, bool isPossiblyRounded)
        {
            // Type and PossiblyRounded must be assigned before DefineBreak runs, because it reads
            // both; moving these lines below it would compute the break from default values.
            Type = type;
            NodeAngle = nodeAngle;
            PossiblyRounded = isPossiblyRounded;
            PositionOnRedLine = position;
            var isBreak = DefineBreak();
            // IsBreak is computed once here; later changes to PossiblyRounded inside SetParameters
            // do not update the Axis.
            Axis = new Axis() {Name = axisName, IsBreak = isBreak};
            Direction = direction;
        }

        /// <summary>
        /// Supplies Vector1 and Vector2, the two edge directions that SetParameters uses for the
        /// corner angle, the trims and the rounded-corner shelf.
        /// </summary>
        public NodeAngle NodeAngle { get; set; }
        
        /// <summary>
        /// Тип ноды
        /// </summary>
        public NodeType Type { get; set; }

        /// <summary>
        /// Позиция
        /// </summary>
        public double PositionOnRedLine { get; set; }

        /// <summary>
        /// Ось на которой расположена нода
        /// </summary>
        public Axis Axis { get; set; }

        /// <summary>
        /// Chooses between the mirrored Left and Right settings for outer and inner corners that
        /// are not rounded.
        /// </summary>
        public NodeDirection Direction { get; set; }

        /// <summary>
        /// Является ли данный угол пересечения круглым?
        /// </summary>
        public bool PossiblyRounded { get; set; }

        /// <summary>
        /// The pair of segment types picks the top-level branch in SetParameters and must be set
        /// before it is called.
        /// </summary>
        public SegmentType LeftSegmentType { get; set; }
        public SegmentType RightSegmentType { get; set; }

        /// <summary>
        /// A UType on either side switches coaxial glass junctions and rounded outer corners to the
        /// variants that use uDist as the hook offset.
        /// </summary>
        public BendType LeftUType { get; set; }
        public BendType RightUType { get; set; }

        /// <summary>
        /// The key names the left segment, the junction kind and the right segment, for example
        /// "FlatP-CoaxC-Door", and is paired with this node's angle; branches that set no key leave
        /// its previous value in place.
        /// </summary>
        public KeyValuePair<string, NodeAngle> SupportGroupId { get; set; }
        public EdgeSettings LeftEdgeSettings { get; set; }
        public EdgeSettings RightEdgeSettings { get; set; }

        /// <summary>
        /// Reset to true at the start of each SetParameters call and set to false by the explicit
        /// else branches for combinations that have no settings.
        /// </summary>
        public bool IsValid { get; set; }
        
        /// <summary>
        /// Определение стыка в центре или не
        /// </summary>
        /// <returns></returns>
        private bool DefineBreak()
        {
            // Coaxial junctions and rounded outer right corners get no break; every other type,
            // including a square outer right corner, returns true.
            if (Type == NodeType.Coaxial || (Type == NodeType.OuterRightCorner && PossiblyRounded))
                return false;
            
            return true;
        }

        /// <summary>
        /// Expects NodeAngle, Type, Direction and both segment and bend types to be set, and
        /// dereferences polyProps.RCornerParam, so that object must be present.
        /// </summary>
        internal void SetParameters(PolyProps polyProps)
        {
            double seam = polyProps.Seam;
            double thickness = polyProps.Thickness;
            double radius = polyProps.RCornerParam.Radius;
            double tail = polyProps.RCornerParam.Tail;

            // 0.5·π·radius is the length of a quarter arc; with tail 10 and radius 20 this gives
            // 10 + 31.42 + 11 = 52.42.
            double uDist = tail + 0.5f*Math.PI*(radius) + 11;
            // With thickness 16 the high offset is 200.5 and the low offset is 76.5; DecideRCorner
            // uses the low one only when one side is a UType.
            double highUOffset = thickness + 0.5 + 184;
            double lowUOffset = thickness + 0.5 + 60;

            // RhinoCommon returns the unsigned angle between the vectors in radians, from 0 to π,
            // which drives the acute and obtuse trims below.
            double angle = Vector3d.VectorAngle(NodeAngle.Vector2, NodeAngle.Vector1);

            IsValid = true;

            // An open left side paired with panels gives the right edge a hook offset of 19 on its
            // own inner side; nothing is trimmed.
            if (LeftSegmentType == SegmentType.None)
            {
                if (RightSegmentType == SegmentType.Panels)
                {
                    RightEdgeSettings = BuildSettingsRight(0, 0, 19, "inside", 0, 0);

                    SupportGroupId = new KeyValuePair<string, NodeAngle>("End-FlatP", NodeAngle);
                }
                else if (RightSegmentType == SegmentType.Glass)
                {
                    // Glass forces the node to be treated as not rounded, and its edge gets a null
                    // side, so GetSide returns HookSide.Undefined.
                    PossiblyRounded = false;

                    RightEdgeSettings = BuildSettingsRight(0, 0, 0, null, 0, 0);
                }
                else if (RightSegmentType == SegmentType.Closet)
                {

                }
                
                else IsValid = false;
            }

            else if (LeftSegmentType == SegmentType.Panels)
            {
                if (RightSegmentType == SegmentType.None)
                {
                    LeftEdgeSettings = BuildSettingsLeft(0, 0, 19, "inside", 0, 0);

                    SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-End", NodeAngle);
                }
                else if (RightSegmentType == SegmentType.Panels)
                {
                    // Between two panel runs the corner type decides everything: coaxial joints
                    // split the seam evenly with seamTrim 0.5 on both edges.
                    if (Type == NodeType.Coaxial)
                    {
                        LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, 19, "outside", 0, 0);
                        RightEdgeSettings = BuildSettingsRight(0.5f, 0, 19, "outside", 0, 0);

                        SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-CoaxC-FlatP", NodeAngle);
                    }
                    else if (Type == NodeType.OuterRightCorner)
                    {
                        if (PossiblyRounded)
                        {
                            // Rounded outer right corners are settled by DecideRCorner, which also
                            // looks at the bend types.
                            DecideRCorner(thickness, radius, tail, seam, uDist, highUOffset, lowUOffset);
                        }
                        else if (Direction == NodeDirection.Left)
                        {
                            // The right edge is extended by the thickness and its hook offset
                            // shrinks by the same amount; with thickness 16 that is an extension
                            // of 16, hook offset 34 and plinth and cornice offsets of 42.5, while
                            // the left edge gets 16.5.
                            LeftEdgeSettings = BuildSettingsLeft(0, 0, 50, "inside", thickness + 0.5, thickness + 0.5);
                            RightEdgeSettings = BuildSettingsRight(0, thickness, 50 - thickness, "inside", thickness + 0.5 + 26, thickness + 0.5 + 26);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterS_L-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            // Mirror of the Left case: the extension and the larger plinth and
                            // cornice offsets move to the left edge.
                            LeftEdgeSettings = BuildSettingsLeft(0, thickness, 50 - thickness, "inside", thickness + 0.5 + 26, thickness + 0.5 + 26);
                            RightEdgeSettings = BuildSettingsRight(0, 0, 50, "inside", thickness + 0.5, thickness + 0.5);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterS_R-FlatP", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.OuterAcuteCorner)
                    {
                        if (PossiblyRounded)
                        {

                        }
                        else if (Direction == NodeDirection.Left)
                        {
                            // For a square corner angle π/2 gives tan(π/4) = 1, so the trim equals
                            // the thickness; at π/3 it grows to about 1.73 times the thickness,
                            // and it shrinks as the angle nears π.
                            var trim = thickness / Math.Tan(angle / 2);
                            LeftEdgeSettings = BuildSettingsLeft(0, trim, 19, "inside", trim, trim);
                            RightEdgeSettings = BuildSettingsRight(0, trim, 19, "inside", trim, trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterAC_L-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            var trim = thickness / Math.Tan(angle / 2);
                            LeftEdgeSettings = BuildSettingsLeft(0, trim, 19, "inside", trim, trim);
                            RightEdgeSettings = BuildSettingsRight(0, trim, 19, "inside", trim, trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterAC_R-FlatP", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.OuterObtuseCorner)
                    {
                        if (PossiblyRounded)
                        {

                        }
                        else if (Direction == NodeDirection.Left)
                        {
                            // Same trim as the acute case, but the hook offset is 50 minus the
                            // thickness instead of 19.
                            var trim = thickness / Math.Tan(angle / 2);
                            LeftEdgeSettings = BuildSettingsLeft(0, trim, 50 - thickness, "inside", trim, trim);
                            RightEdgeSettings = BuildSettingsRight(0, trim, 50 - thickness, "inside", trim, trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterOC_L-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            var trim = thickness / Math.Tan(angle / 2);
                            LeftEdgeSettings = BuildSettingsLeft(0, trim, 50 - thickness, "inside", trim, trim);
                            RightEdgeSettings = BuildSettingsRight(0, trim, 50 - thickness, "inside", trim, trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterOC_R-FlatP", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.InnerRightCorner)
                    {
                        if (Direction == NodeDirection.Left)
                        {
                            // Inner corners use negative extensions and offsets. One edge takes
                            // the whole seam (seamTrim 1), while the other is shortened by the
                            // thickness with offsets 26 larger in magnitude.
                            LeftEdgeSettings = BuildSettingsLeft(1, 0, 19, "outside", -(thickness + 0.5), -(thickness + 0.5));
                            RightEdgeSettings = BuildSettingsRight(0, -thickness, 19, "outside", -(thickness + 0.5 + 26), -(thickness + 0.5 + 26));

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerRC_R-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            LeftEdgeSettings = BuildSettingsLeft(0, -thickness, 19, "outside", -(thickness + 0.5 + 26), -(thickness + 0.5 + 26));
                            RightEdgeSettings = BuildSettingsRight(1, 0, 19, "outside", -(thickness + 0.5), -(thickness + 0.5));

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerRC_L-FlatP", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.InnerAcuteCorner)
                    {
                        if (Direction == NodeDirection.Left)
                        {
                            // Since sin(angle − π/2) = −cos(angle), this equals thickness·(1 + cos
                            // angle)/sin angle, that is thickness/tan(angle/2); at π/2 it is the
                            // thickness, and at 2π/3 with thickness 16 it is about 9.24.
                            var trim = (thickness - Math.Sin(angle - Math.PI * 0.5) * thickness) / Math.Sin(Math.PI - angle);
                            LeftEdgeSettings = BuildSettingsLeft(1, 0, 19, "outside", -trim, -trim);
                            RightEdgeSettings = BuildSettingsRight(0, -trim, 19, "inside", -trim, -trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerAC_R-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            var trim = (thickness - Math.Sin(angle - Math.PI * 0.5) * thickness) / Math.Sin(Math.PI - angle);
                            LeftEdgeSettings = BuildSettingsLeft(0, -trim, 19, "inside", -trim, -trim);
                            RightEdgeSettings = BuildSettingsRight(1, 0, 19, "outside", -trim, -trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerAC_L-FlatP", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.InnerObtuseCorner)
                    {
                        if (Direction == NodeDirection.Left)
                        {
                            var trim = (thickness - Math.Sin(angle - Math.PI * 0.5) * thickness) / Math.Sin(Math.PI - angle);
                            LeftEdgeSettings = BuildSettingsLeft(1, 0, 19, "outside", -trim, -trim);
                            RightEdgeSettings = BuildSettingsRight(0, -trim, 19, "inside", -trim, -trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerOC_R-FlatP", NodeAngle);
                        }
                        else if (Direction == NodeDirection.Right)
                        {
                            var trim = (thickness - Math.Sin(angle - Math.PI * 0.5) * thickness) / Math.Sin(Math.PI - angle);
                            LeftEdgeSettings = BuildSettingsLeft(0, -trim, 19, "inside", -trim, -trim);
                            RightEdgeSettings = BuildSettingsRight(1, 0, 19, "outside", -trim, -trim);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerOC_L-FlatP", NodeAngle);
                        }
                    }
                }
                else if (RightSegmentType == SegmentType.Door)
                {
                    if (Type == NodeType.Coaxial)
                    {
                        // Only a coaxial joint is accepted next to a door: the panel edge gets a
                        // hook offset of 121 and a plinth offset of half the seam plus 33, which
                        // is 35 for a seam of 4.
                        LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, 121, "inside", (seam / 2) + 33, 0);
                        RightEdgeSettings = BuildSettingsRight(0.5f, 0, 19, "outside", 0, 0);

                        SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-CoaxC-Door", NodeAngle);
                    }
                    else IsValid = false;
                }
                else if (RightSegmentType == SegmentType.Closet)
                {
                    if (Type == NodeType.Coaxial)
                    {
                        LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, 19, "outside", 0, 0);
                        RightEdgeSettings = BuildSettingsRight(0.5f, 0, 19, "outside", 0, 0);

                        SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-CoaxC-Closet", NodeAngle);
                    }
                    else if (Type == NodeType.OuterRightCorner)
                    {
                        if (PossiblyRounded)
                        {
                            Vector3d vec1 = NodeAngle.Vector1;
                            Vector3d vec2 = NodeAngle.Vector2;

                            // The shelf adds half the seam to the value from Utils.GetRoundCShelf,
                            // and both edges are extended by it.
                            var shelf = Utils.GetRoundCShelf(vec1, vec2, radius, tail) + seam / 2;
                            LeftEdgeSettings = BuildSettingsLeft(0.5f, shelf, 19, "outside", highUOffset, highUOffset);
                            RightEdgeSettings = BuildSettingsRight(0.5f, shelf, 19, "outside", 0, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterC-Closet", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.InnerRightCorner)
                    {
                        // The panel edge is shortened by the thickness, and the closet edge takes
                        // the whole seam with no hook offset.
                        LeftEdgeSettings = BuildSettingsLeft(0, -thickness, 19, "inside", 0, 0);
                        RightEdgeSettings = BuildSettingsRight(1, 0, 0, "inside", 0, 0);

                        SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerC-Closet", NodeAngle);
                    }
                    
                    else IsValid = false;
                }
                else if (RightSegmentType == SegmentType.Glass)
                {
                    if (Type == NodeType.Coaxial)
                    {
                        if (LeftUType == BendType.UType)
                        {
                            PossiblyRounded = false;

                            // A U-bent left panel takes half the seam and uses uDist as its hook
                            // offset, while the glass edge is pulled back by 50.
                            LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, uDist, "inside", 0, 0);
                            RightEdgeSettings = BuildSettingsRight(0, -50, 19, "outside", 0, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("UP-CoaxC-Glass", NodeAngle);
                        }
                        else
                        {
                            // Vector3d is a struct, so rotating these local copies leaves
                            // NodeAngle unchanged.
                            Vector3d vec1 = NodeAngle.Vector1;
                            Vector3d vec2 = NodeAngle.Vector2;

                            double signedAngle = Vector3d.VectorAngle(vec2, vec1, Vector3d.ZAxis);

                            // Rotating vec2 by half the angle from vec2 to vec1 around Z turns it
                            // onto the bisector, which is then normalised before it is passed on
                            // as the second direction.
                            vec2.Rotate(signedAngle / 2, Vector3d.ZAxis);
                            vec2.Unitize();
                            var shelf =  Utils.GetRoundCShelf(vec1, vec2, radius, tail)+seam/2;
                            LeftEdgeSettings = BuildSettingsLeft(0.5f, shelf, 19, "outside", highUOffset, highUOffset);
                            RightEdgeSettings = BuildSettingsRight(0, -50, 19, "outside", 0, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-CoaxC-Glass", NodeAngle);
                        }
                    }
                    else if (Type == NodeType.InnerRightCorner)
                    {
                        // The panel edge is pulled back by 55 with plinth and cornice offsets of
                        // −71, and the glass edge by 50 with no hook offset.
                        LeftEdgeSettings = BuildSettingsLeft(0.5f, -55, 19, "outside", -71, -71);
                        RightEdgeSettings = BuildSettingsRight(0, -50, 0, "outside", 0, 0);

                        SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-InnerC-Glass", NodeAngle);
                    }
                    
                    else IsValid = false;
                }
            }
            else
            {
                // The left side is now a door, closet or glass; a door is accepted only as a
                // coaxial joint with panels on the right.
                if (LeftSegmentType == SegmentType.Door)
                {
                    if (RightSegmentType == SegmentType.Panels)
                    {
                        if (Type == NodeType.Coaxial)
                        {
                            LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, 19, "outside", 0, 0);
                            RightEdgeSettings = BuildSettingsRight(0.5f, 0, 121, "inside", (seam / 2) + 33, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("Door-CoaxC-FlatP", NodeAngle);
                        }
                        else IsValid = false;
                    }
                    else IsValid = false;
                }
                else if (LeftSegmentType == SegmentType.Closet)
                {
                    if (RightSegmentType == SegmentType.None)
                    {
                        
                    }
                    else if (RightSegmentType == SegmentType.Panels)
                    {
                        if (Type == NodeType.Coaxial)
                        {
                            // This mirrors FlatP-CoaxC-Closet, except that the closet edge gets a
                            // hook offset of 0.
                            LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, 0, "outside", 0, 0);
                            RightEdgeSettings = BuildSettingsRight(0.5f, 0, 19, "outside", 0, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("Closet-CoaxC-FlatP", NodeAngle);
                        }
                        else if (Type == NodeType.OuterRightCorner)
                        {
                            if (PossiblyRounded)
                            {
                                // Same shelf as the panel-closet rounded corner, with the high
                                // offset moved to the panel edge, which is on the right here.
                                Vector3d vec1 = NodeAngle.Vector1;
                                Vector3d vec2 = NodeAngle.Vector2;

                                var shelf = Utils.GetRoundCShelf(vec1, vec2, radius, tail) + seam / 2;
                                LeftEdgeSettings = BuildSettingsLeft(0.5f, shelf, 0, "outside", 0, 0);
                                RightEdgeSettings = BuildSettingsRight(0.5f, shelf, 19, "outside", highUOffset, highUOffset);

                                SupportGroupId = new KeyValuePair<string, NodeAngle>("Closet-OuterC-FlatP", NodeAngle);
                            }
                            else IsValid = false;
                        }
                        else if (Type == NodeType.InnerRightCorner)
                        {
                            // Mirror of FlatP-InnerC-Closet: the closet edge takes the whole seam,
                            // and the panel edge is shortened by the thickness.
                            LeftEdgeSettings = BuildSettingsLeft(1, 0, 0, "inside", 0, 0);
                            RightEdgeSettings = BuildSettingsRight(0, -thickness, 19, "inside", 0, 0);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("Closet-InnerC-FlatP", NodeAngle);
                        }
                        else IsValid = false;
                    }
                    else IsValid = false;
                }
                else if (LeftSegmentType == SegmentType.Glass)
                {
                    if (RightSegmentType == SegmentType.None)
                    {
                        PossiblyRounded = false;

                        // Both edges get a null side, so each HookSide becomes Undefined and no
                        // SupportGroupId is set.
                        LeftEdgeSettings = BuildSettingsLeft(0, 0, 0, null, 0, 0);
                        RightEdgeSettings = BuildSettingsRight(0, 0, 0, null, 0, 0);
                    }
                    else if (RightSegmentType == SegmentType.Panels)
                    {
                        if (Type == NodeType.Coaxial)
                        {
                            if (RightUType == BendType.UType)
                            {
                                PossiblyRounded = false;

                                LeftEdgeSettings = BuildSettingsLeft(0, -50, 19, "outside", 0, 0);
                                RightEdgeSettings = BuildSettingsRight(0.5f, 0, uDist, "inside", 0, 0);

                                SupportGroupId = new KeyValuePair<string, NodeAngle>("Glass-CoaxC-UP", NodeAngle);
                            }
                            else
                            {
                                Vector3d vec1 = NodeAngle.Vector1;
                                Vector3d vec2 = NodeAngle.Vector2;

                                double signedAngle = Vector3d.VectorAngle(vec2, vec1, Vector3d.ZAxis);

                                // Mirror of the glass-on-the-right case: vec1 is turned back by
                                // half the signed angle onto the bisector, and vec2 is used as
                                // given.
                                vec1.Rotate(-signedAngle / 2, Vector3d.ZAxis);
                                vec1.Unitize();
                                double shelf =  Utils.GetRoundCShelf(vec1, vec2, radius, tail) + seam / 2;

                                LeftEdgeSettings = BuildSettingsLeft(0, -50, 19, "outside", 0, 0);
                                RightEdgeSettings = BuildSettingsRight(0.5f, shelf, 19, "outside", highUOffset, highUOffset);

                                SupportGroupId = new KeyValuePair<string, NodeAngle>("Glass-CoaxC-FlatP", NodeAngle);
                            }
                        }
                        else if (Type == NodeType.InnerRightCorner)
                        {
                            LeftEdgeSettings = BuildSettingsLeft(0, -50, 0, "outside", 0, 0);
                            // Mirror of FlatP-InnerC-Glass with the sides swapped.
                            RightEdgeSettings = BuildSettingsRight(0.5f, -55, 19, "outside", -71, -71);

                            SupportGroupId = new KeyValuePair<string, NodeAngle>("Glass-InnerC-FlatP", NodeAngle);
                        }
                        else IsValid = false;
                    }
                    else if (RightSegmentType == SegmentType.Glass)
                    {
                        // Two glass segments meet with neutral settings and no SupportGroupId, the
                        // same as glass next to an open end.
                        PossiblyRounded = false;

                        LeftEdgeSettings = BuildSettingsLeft(0, 0, 0, null, 0, 0);
                        RightEdgeSettings = BuildSettingsRight(0, 0, 0, null, 0, 0);
                    }
                    
                    else IsValid = false;
                }
                else IsValid = false;
            }
        }

        /// <summary>
        /// RightUType is checked first, so when both sides are UType the "FlatP-OuterC-UP" layout
        /// is chosen; without any UType both edges share the shelf and the high offset.
        /// </summary>
        private void DecideRCorner(double thickness, double radius, double tail, double seam, double uDist, double highUOffset, double lowUOffset)
        {
            Vector3d vec1 = NodeAngle.Vector1;
            Vector3d vec2 = NodeAngle.Vector2;

            double shelf =
                Utils.GetRoundCShelf(vec1, vec2, radius, tail) + seam / 2;
            if (RightUType == BendType.UType)
            {
                // The flat side is extended by the shelf and uses the low offset, and the U side
                // takes half the seam with uDist as its hook offset.
                LeftEdgeSettings = BuildSettingsLeft(0.5f, shelf, 19, "outside", lowUOffset, lowUOffset);
                RightEdgeSettings = BuildSettingsRight(0.5f, 0, uDist, "inside", 0, 0);

                SupportGroupId = new KeyValuePair<string, NodeAngle>("FlatP-OuterC-UP", NodeAngle);
            }
            else if (LeftUType == BendType.UType)
            {
                LeftEdgeSettings = BuildSettingsLeft(0.5f, 0, uDist, "inside", 0, 0);
                RightEdgeSettings = BuildSettingsRight(0.5f, shelf, 19, "outside", lowUOffset, lowUOffset);

                SupportGroupId = new KeyValuePair<string, NodeAngle>("UP-OuterC-FlatP", NodeAngle);
            }
            else
            {
                LeftEdgeSettings = BuildSettingsLeft(0.5f, shelf, 19, "outside", highUOffset, highUOffset);
                RightEdgeSettings = BuildSettingsRight(0.5f, shelf, 19, "outside", highUOffset, highUOffset);

                SupportGroupId = new KeyValuePair<string, NodeAngle>("RoundedCorner", NodeAngle);
            }
        }

        /// <summary>
        /// Packs the six values into EdgeSettings; edgeTrim is stored as EdgeExtend, and the side
        /// word is resolved from the left edge's point of view.
        /// </summary>
        private EdgeSettings BuildSettingsLeft(float seamTrim, double edgeTrim, double offset, string side, double plinth, double cornice)
        {
            var settings = new EdgeSettings()
            {
                SeamTrim = seamTrim,
                EdgeExtend = edgeTrim,
                HooksAxisOffset = offset,
                HookSide = GetSide(side, true),
                PlinthOffset = plinth,
                CorniceOffset = cornice
            };

            return settings;
        }

        /// <summary>
        /// Identical to BuildSettingsLeft except that the side word is resolved for the right edge,
        /// which makes the hook sides mirror each other.
        /// </summary>
        private EdgeSettings BuildSettingsRight(float seamTrim, double edgeTrim, double offset, string side, double plinth, double cornice)
        {
            var settings = new EdgeSettings()
            {
                SeamTrim = seamTrim,
                EdgeExtend = edgeTrim,
                HooksAxisOffset = offset,
                HookSide = GetSide(side, false),
                PlinthOffset = plinth,
                CorniceOffset = cornice
            };

            return settings;
        }

        /// <summary>
        /// Maps "outside" to the side facing away from the edge (Right for a left edge, Left for a
        /// right edge) and "inside" to the edge's own side; C# switch matches a null string to the
        /// null case.
        /// </summary>
        private HookSide GetSide(string side, bool isLeft)
        {
            switch (side)
            {
                case "outside":
                    if (isLeft) return HookSide.Right;
                    else return HookSide.Left;
                case "inside":
                    if (isLeft) return HookSide.Left;
                    else return HookSide.Right;
                case null:
                    return HookSide.Undefined;
                default:
                    // Any other text, including a different letter case such as "Inside", throws,
                    // which aborts SetParameters partway through.
                    throw new Exception("Неправильная ориентация Икля");
            }
        }
    }
}
