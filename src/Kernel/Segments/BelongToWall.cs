/*
 * Holds two settable lists, wall indices and gap positions, left unchecked against each other.
 */
using System.Collections.Generic;

namespace EvroNo.Kernel.Segments
{
    public struct BelongToWall
    {
        public List<int> WallsIndices { get; set; }
        public List<double> GapsPositions { get; set; }
    }
}
