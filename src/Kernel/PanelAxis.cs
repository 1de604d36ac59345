using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroNo.Kernel
{
    /// <summary>
    /// Set of an <see cref="AxisName"/>, a parameter and a break flag.
    /// </summary>
    public class Axis
    {
        /// <summary>
        /// Returns a new instance of the <see cref="Axis"/> class with same properies.
        /// </summary>
        /// <returns>a new <see cref="Axis"/> instance</returns>
        internal Axis Duplicate()
        {
            // Name is duplicated so the copy does not share its AxisName with the source; Name
            // must not be null here.
            return new Axis { Name = Name.Duplicate(), IsBreak = IsBreak, Parameter = Parameter };
        }

        /// <summary>
        /// Gets or sets <see cref="AxisName"/> of the instance of type <see cref="Axis"/>.
        /// </summary>
        public AxisName Name { get; set; }
        /// <summary>
        /// Gets or sets the parameter of the axis.
        /// </summary>
        public double Parameter { get; set; }
        /// <summary>
        /// Defines if axis is a break axis on a node.
        /// </summary>
        public bool IsBreak { get; set; }
    }

    /// <summary>
    /// Used in <see cref="Axis"/> to identify each <see cref="Axis"/> with an <see cref="int"/> ID.
    /// </summary>
    public class AxisName
    {
        /// <summary>
        /// Gets or sets the BreakID of the current <see cref="Axis"/>
        /// </summary>
        public int BreakID { get; set; }
        /// <summary>
        /// Gets or sets the NodeID of the current <see cref="Axis"/>
        /// </summary>
        public int NodeID { get; set; }
        /// <summary>
        /// Gets or sets the DivideID of the current <see cref="Axis"/>
        /// </summary>
        public int DivideID { get; set; }
        /// <summary>
        /// Gets or sets the PanelMiddleID of the current <see cref="Axis"/>
        /// </summary>
        public int PanelMiddleID { get; set; }
        /// <summary>
        /// Gets the axis ID
        /// </summary>
        public string ID => String.Join(";", new List<string> { BreakID.ToString(), NodeID.ToString(), DivideID.ToString(), PanelMiddleID.ToString() });
        /// <summary>
        /// Returns a new instance of the <see cref="AxisName"/> class with same properies.
        /// </summary>
        /// <returns>a new <see cref="AxisName"/> instance</returns>
        internal AxisName Duplicate()
        {
            // All IDs are value types, so this copy is fully independent.
            return new AxisName { BreakID = BreakID, NodeID = NodeID, DivideID = DivideID, PanelMiddleID = PanelMiddleID };
        }
    }

    /// <summary>
    /// Defines the left, middle and right <see cref="Axis"/> of a panel.
    /// </summary>
    public class PanelAxis
    {
        /// <summary>
        /// Returns a new instance of the <see cref="PanelAxis"/> class with same properies.
        /// </summary>
        /// <returns>a new <see cref="PanelAxis"/> instance</returns>
        internal PanelAxis Duplicate()
        {
            // Every axis is duplicated, the middle ones too, so the copy shares no Axis with the
            // source. LeftAxis and RightAxis must not be null.
            return new PanelAxis { LeftAxis = LeftAxis.Duplicate(), MiddleAxis = MiddleAxis?.Select(a => a.Duplicate()).ToList(), RightAxis = RightAxis.Duplicate() };
        }

        /// <summary>
        /// Gets or sets list of <see cref="Axis"/>
        /// </summary>
        public List<Axis> MiddleAxis { get; set; } = new List<Axis>();

        /// <summary>
        /// Gets or sets the left <see cref="Axis"/> or the <see cref="Axis"/> where a left <see cref="HookInProfile"/> can be positionned.
        /// </summary>
        public Axis LeftAxis { get; set; }
        /// <summary>
        /// Gets or sets the right <see cref="Axis"/> or the <see cref="Axis"/> where a right <see cref="HookInProfile"/> can be positionned.
        /// </summary>
        public Axis RightAxis { get; set; }
    }
}
