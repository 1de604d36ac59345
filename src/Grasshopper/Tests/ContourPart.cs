/*
 * Holds one piece of a contour as either a line or an arc, tagged with its form, type and side.
 * Each constructor stores one geometry and sets the other to Unset. Form is passed in rather than
 * derived from the geometry. Side is not set by either constructor and stays Unset until assigned.
 */
using Rhino.Geometry;

namespace EvroNo.Grasshopper.Tests
{
    public enum ContourForm
    {
        Unset,
        Line,
        Arc
    }
    public enum ContourSide
    {
        Unset,
        Outer,
        Inner
    }
    public enum ContourType
    {
        Unset,
        Gap,
        Hole
    }
    public class ContourPart
    {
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
        public Line Line { get; set; }
        public Arc Arc { get; set; }
        public ContourForm Form { get; set; }
        public ContourType Type { get; set; }
        public ContourSide Side { get; set; }
    }
}
