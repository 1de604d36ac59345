/*
 * Describes an unrolled grid: its length and height, its cells and axes, and named lists of
 * elements.
 */
namespace EvroNo
{
    using System.Collections.Generic;

    public class UnrollGrid
    {
        public double Length { get; set; }

        public double Height { get; set; }

        public List<UnrollGridCell> Cells { get; set; }

        public List<UnrollAxis> Axis { get; set; }

        public List<KeyValuePair<string, List<UnrollElement>>> SSElements { get; set; }

        /// <summary>
        /// This constructor leaves every list null.
        /// </summary>
        public UnrollGrid() { }

        /// <summary>
        /// The cells are copied into a new list, while the axis list and the element groups are
        /// kept by reference.
        /// </summary>
        public UnrollGrid(
            List<UnrollAxis> axis,
            List<UnrollGridCell> cells,
            List<KeyValuePair<string, List<UnrollElement>>> ssElementsDict,
            double length, double height)
        {
            Axis = axis;
            Cells = new List<UnrollGridCell>(cells);
            SSElements = ssElementsDict;
            Length = length;
            Height = height;
        }
    }
}
