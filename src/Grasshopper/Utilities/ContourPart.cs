/*
 * Holds one piece of a contour, either a Line or an Arc. Each constructor sets the unused shape to
 * Unset, so callers can tell which kind the piece is.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Arc = Rhino.Geometry.Arc;
using Line = Rhino.Geometry.Line;

namespace EvroNo.Grasshopper.Utilities
{
    public class ContourPart
    {
        public Line Line { get; set; }
        public Arc Arc { get; set; }
        public ContourForm Form { get; set; }
        public ContourType Type { get; set; }
        /// <summary>
        /// Neither constructor sets Side, so it keeps its enum default until it is assigned.
        /// </summary>
        public ContourSide Side { get; set; }

        public ContourPart(Line line, ContourForm form, ContourType type)
        {
            Line = line;
            Form = form;
            Type = type;
            Arc = Arc.Unset;
        }

        public ContourPart(Arc arc, ContourForm form, ContourType type)
        {
            Arc = arc;
            Form = form;
            Type = type;
            Line = Line.Unset;
        }
    }
}
