// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: RhinoApp (command-line
// output printed to Console.Out, Idle raised by the host through RaiseIdle), Rhino.Commands.Result,
// Rhino.ApplicationSettings, Rhino.UI.LocalizeStringPair, and empty placeholders for namespaces that
// the project imports without using anything from them.
using System;
using Rhino.DocObjects;

namespace Rhino
{
    public static class RhinoApp
    {
        public static event EventHandler Idle;
        public static void WriteLine(string message) => Console.Out.WriteLine(message);
        public static void Write(string message) => Console.Out.Write(message);
        // Host-side entry point: the host calls it when it goes idle.
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }
}

namespace Rhino.ApplicationSettings
{
    [Flags]
    public enum OsnapModes
    {
        None = 0, Near = 2, Focus = 8, Center = 0x20, Vertex = 0x40, Knot = 0x80, Quadrant = 0x200,
        Midpoint = 0x800, Intersection = 0x2000, End = 0x20000, Perpendicular = 0x80000, Tangent = 0x200000,
        Point = 0x8000000
    }

    public static class ModelAidSettings
    {
        public static OsnapModes OsnapModes { get; set; } = OsnapModes.End | OsnapModes.Near;
    }

    public class SelectionFilterSettingsState
    {
        internal ObjectType GlobalGeometryFilter;
    }

    public static class SelectionFilterSettings
    {
        public static ObjectType GlobalGeometryFilter { get; set; } = ObjectType.AnyObject;
        public static SelectionFilterSettingsState GetCurrentState() => new SelectionFilterSettingsState { GlobalGeometryFilter = GlobalGeometryFilter };
        public static void UpdateFromState(SelectionFilterSettingsState state) => GlobalGeometryFilter = state.GlobalGeometryFilter;
    }
}

namespace Rhino.UI
{
    public struct LocalizeStringPair
    {
        public LocalizeStringPair(string english, string local) { English = english; Local = local; }
        public string English { get; }
        public string Local { get; }
    }
}

// Namespaces imported by the project with nothing used from them.
namespace Rhino.NodeInCode { public static class NodeInCodePlaceholder { } }
namespace Rhino.Runtime { public static class RuntimePlaceholder { } }
namespace Rhino.PlugIns { public static class PlugInsPlaceholder { } }
namespace Rhino.Render.ChangeQueue { public static class ChangeQueuePlaceholder { } }
