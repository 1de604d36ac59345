using EvroNo.Profiles;
using EvroNo.GH.Utilities;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Geometry;
using System.Windows.Forms;
using GH_IO.Serialization;
using Rhino.Geometry.Collections;
using Rhino.Runtime;
using Newtonsoft.Json;
using Google.Apis;
using EvroNo;
using EvroNo.Kernel.Segments;
using System.Xml.Serialization;
using EvroNo.Hooks;

namespace EvroNo.GH.Utilities
{
    /// <summary>
    /// Внешний контур, внутренний контур, или цифра (GAP, HOLE)
    /// </summary>
    public enum ContourType
    {
        /// <summary>
        /// Unset is zero, the default for a field of this type.
        /// </summary>
        Unset,

        Gap,

        Hole,
    }
    /// <summary>
    /// Прямой или дуговой контур
    /// </summary>
    public enum ContourForm
    {
        /// <summary>
        /// Unset is zero, the default for a field of this type.
        /// </summary>
        Unset,

        Line,
        Arc,
    }
    /// <summary>
    /// Сторона панели на которой расположен контур 
    /// </summary>
    public enum ContourSide
    {
        /// <summary>
        /// Unset is zero, the default for a field of this type.
        /// </summary>
        Unset,

        Outer,
        Inner,
    }
}
