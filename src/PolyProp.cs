/*
 * Gathers per-polyline settings into one object: an identifier, height and vertical sizes,
 * integer-keyed segment properties with per-panel materials, and integer-keyed node properties.
 * The full constructor merges several index-keyed dictionaries into the Segments and Nodes maps,
 * so one index can collect values from more than one input. GetMatByPanelPosition reads that
 * merged data back by segment and panel index. VSizes does not return the stored list directly; on
 * every read it passes the list through GetTrueVSizes, which fits the sizes between Plinth and
 * Height minus Cornice, with Seam gaps between panels.
 */
using System.Collections.Generic;

namespace EvroNo
{
    public class PolyProps
    {
        public string Guid { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Raw sizes as supplied; VSizes exposes a recomputed copy instead.
        /// </summary>
        public List<double> vSizes;
        public List<double> VSizes 
        {
            // Recomputed on each read from the current Height, Cornice, Plinth and Seam, so those
            // values should be set before reading.
            get { return vSizes != null ? GetTrueVSizes(vSizes) : null; }
        }
        public double Seam { get; set; }
        public double Plinth {  get; set; }
        public double Cornice {  get; set; }
        public double Thickness { get; set; }
        
        public Dictionary<int, PPSegProp> Segments { get; set; } = new Dictionary<int, PPSegProp>();
        public Dictionary<int, PPNode> Nodes { get; set; } = new Dictionary<int, PPNode>();   

        public RCornerParam RCornerParam { get; set; }
        #region CunstructorMethods
        public PolyProps() { }
        public PolyProps(string guid, double height,List<double> verticalSizes, 
            Dictionary<int, string> segmentTypes,
            Dictionary<int, string> pPNodeType, Dictionary<int, string> pPNodeSide, 
            Dictionary<int, Dictionary<int, string>> matsBySegments) 
        {
            Guid = guid;
            Height = height;
            vSizes = verticalSizes;

            Dictionary<int, PPSegProp> ppSegProps = new Dictionary<int, PPSegProp>();

            //Init Segments
            foreach (var item in segmentTypes)
            {
                var index = item.Key;
                var segType = item.Value;

                PPSegProp ppSegProp = new PPSegProp() { Type = segType };
                
                ppSegProps.Add(index, ppSegProp);
            }

            //Init PanelMats
            foreach (var item in matsBySegments)
            {
                var index = item.Key;

                if(ppSegProps.ContainsKey(index))
                {
                    var prop = ppSegProps[index];
                    prop.Materials = item.Value;
                    ppSegProps[index] = prop;
                }

                else
                { 
                    var mats = item.Value;
                    PPSegProp ppSegProp = new PPSegProp() { Materials = mats };
                    ppSegProps.Add(index, ppSegProp);
                }
            }

            Segments = ppSegProps;

            var destNodes = new Dictionary<int, PPNode>();

            //Init Nodes
            foreach (var item in pPNodeType)
            {
                var index = item.Key;
                var nodeType = item.Value;  
                
                if(destNodes.ContainsKey(index))
                {
                    var prop = destNodes[index];
                    prop.Type = nodeType;
                    destNodes[index] = prop;
                }

                else
                {
                    PPNode pPNode = new PPNode() { Type = nodeType };
                    destNodes.Add(index, pPNode);
                }
            }

            foreach (var item in pPNodeSide) 
            {
                var index = item.Key;
                var nodeSide = item.Value;

                if (destNodes.ContainsKey(index))
                {
                    var prop = destNodes[index];
                    prop.Side = nodeSide;
                    destNodes[index] = prop;
                }

                else
                {
                    PPNode pPNode = new PPNode() { Side = nodeSide };
                    destNodes.Add(index, pPNode);
                }
            }

            Nodes = destNodes;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty string when segment x is absent, has no materials or lacks key y.
        /// </summary>
        public string GetMatByPanelPosition(int x, int y)
        {
            var ret = string.Empty;

            if (Segments.ContainsKey(x)) 
            {
                var segment = Segments[x];                
                if(segment.Materials != null && segment.Materials.Count > 0) 
                {
                    if (segment.Materials.ContainsKey(y))
                        ret = segment.Materials[y];
                }
            }

            return ret;
        }

        /// <summary>
        /// Lays panels upward from Plinth, with Seam added after each one, up to the limit Height
        /// minus Cornice. A size that would pass the limit is cut to end exactly at it, and the
        /// loop stops. The last size, when it fits, is stretched to reach the limit. Example:
        /// Height 3000, Cornice 100, Plinth 100, Seam 10 and sizes [1000, 1000, 1000] give a limit
        /// of 2900. The first panel spans 100 to 1100, the second 1110 to 2110, and the third would
        /// end at 3120, so it is cut to 780. Result: [1000, 1000, 780].
        /// </summary>
        public List<double> GetTrueVSizes(List<double> oldVSizes)
        {
            var vSizes = new List<double>();
            var trueH = Height - Cornice;
            var prevL = Plinth;

            for (int i = 0; i < oldVSizes.Count; i++)
            {
                var vSize = oldVSizes[i];
                // Once the seams have pushed the start past the limit, no further sizes are
                // produced.
                if(prevL >= trueH) 
                    break;

                double l;
                if (prevL + vSize <= trueH)
                {
                    if(i < oldVSizes.Count - 1) 
                    {
                        l = prevL + vSize;
                        vSizes.Add(l - prevL);
                    }
                    else 
                    {
                        l = trueH;
                        vSizes.Add(l - prevL);
                    }
                    
                }
                else
                {
                    l = trueH;
                    vSizes.Add(l - prevL);
                    break;
                }
                prevL = l;
                prevL += Seam;
            }

            return vSizes;
        }
        #endregion
    }

    public class RCornerParam
    {
        public RCornerParam(double radius, double tail)
        {
            Radius = radius;
            Tail = tail;
        }

        public double Radius {  get; set; }
        public double Tail { get; set; }
    }

    public class PPNode
    {
        public string Type { get; set; }
        public string Side { get; set; }
    }

    public class PPSegProp
    {
        public PPSegProp() { }
        public PPSegProp(string segType, Dictionary<int, string> mats) 
        {
            Type = segType;
            Materials = mats;
        }

        public string Type { get; set; }
        /// <summary>
        /// Starts as an empty dictionary, which the constructors may replace.
        /// </summary>
        public Dictionary<int,string> Materials { get; set; } = new Dictionary<int, string>();
    }
}
