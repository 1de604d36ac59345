/*
 * Groups a part's height and its list of vertical sizes with string lookups by integer key for
 * segment types, node types and node sides. It also holds materials keyed by 2D point.
 */
using Google.Apis.Sheets.v4.Data;
using Rhino.NodeInCode;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace EvroNo
{
    public struct PartParams
    {
        public double Height;

        public List<double> VSizes;

        public Dictionary<int, string> PPSegmentType;

        public Dictionary<int, string> PPNodeType;

        public Dictionary<int, string> PPNodeSide;

        public Dictionary<System.Drawing.Point, string> Material;

        /// <summary>
        /// The arguments are stored as given, so the lists and dictionaries stay shared with the
        /// caller, and copies of the struct share them as well.
        /// </summary>
        public PartParams(double
            height,
            List<double> vSizes,
            Dictionary<int, string> pPSegmentType,
            Dictionary<int, string> pPNodeType,
            Dictionary<int, string> pPNodeSide,
            Dictionary<System.Drawing.Point, string> material)
        {
            Height = height;
            VSizes = vSizes;
            PPSegmentType = pPSegmentType;
            PPNodeType = pPNodeType;
            PPNodeSide = pPNodeSide;
            Material = material;
        }
    }
}
