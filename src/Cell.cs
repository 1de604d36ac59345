/*
 * Represents one cell of a wall grid. The first constructor takes space type, stage and floor
 * number from the project settings, and the second copies them from an existing cell. Each cell
 * stores its grid position, cell type, subtype and vertical interval, and these values are joined
 * into a readable ID.
 */
using Rhino.Geometry;
using System;
using System.Net.Http.Headers;

namespace EvroNo
{
    public class Cell : ProjectInfo
    {
        public Cell(Position position, CellType type, string subType, Interval vInterval, ProjectSettings projectSettings)
        {
            SpaceType = projectSettings.SpaceType;
            Stage = projectSettings.Stage;
            FloorNumber = projectSettings.FloorNumber;
            SubType = subType;
            Position = position;
            Type = type;
            VInterval = vInterval;
        }

        public Cell(Cell cell)
        {
            SpaceType = cell.SpaceType;
            Stage = cell.Stage;
            FloorNumber = cell.FloorNumber;
            SubType = cell.SubType;
            Position = cell.Position;
            Type = cell.Type;
            VInterval = cell.VInterval;
        }

        /// <summary>
        /// Column and Row are shifted by one so the ID counts from 1; stage and floor are padded to
        /// two digits and the column to three, while the row is not padded. Example: SpaceType "O",
        /// Stage 3, Floor 12, SubType "A", Column 4, Row 0 gives "O-03-12-A-005-1".
        /// </summary>
        public string ID => $"{SpaceType}-{Stage:00}-{FloorNumber:00}-{SubType}-{Position.Column + 1:000}-{Position.Row + 1}";
        public Position Position { get; set; }
        public CellType Type { get; set; }
        public string SubType { get; set; }
        public Interval VInterval { get; set; }
    }
}
