/*
 * Holds a panel's integer grid address (system, column and row), each zero by default.
 */
namespace EvroNo
{
    public struct Position
    {
        public int System;
        public int Column;
        public int Row;

        public Position(int System = 0, int Column = 0, int Row = 0)
        {
            this.System = System;
            this.Column = Column;
            this.Row = Row;
        }
    }
}
