/*
 * Lists the kinds a cell can be, with Undefined as the zero default.
 */
using Newtonsoft.Json;

namespace EvroNo
{
    public enum CellType
    {
        Undefined,
        Panel,
        Door,
        Closet,
        Glass,
    }
}
