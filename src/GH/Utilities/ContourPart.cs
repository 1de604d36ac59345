/*
 * Stores one piece of a contour as either a line or an arc, with its form and type. Each
 * constructor sets the other shape to Unset, so a caller can check which one holds the geometry.
 */
using Rhino.Geometry;

namespace EvroNo.GH.Utilities
{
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
