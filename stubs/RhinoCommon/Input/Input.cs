// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.Input and
// Rhino.Input.Custom. GetObject, GetPoint and their options take their answers from InputQueue, which
// the host fills (host-side entry point: InputQueue.Enqueue(object answer), InputQueue.Clear()).
// The prompt (with its options) is printed through RhinoApp.WriteLine when a Get starts.
//
// Answers, taken in order:
//   Guid, RhinoObject, ObjRef, or a string "<guid>"   picks that object (GetObject; it must pass GeometryFilter)
//   a string "<guid>#<n>"                              picks sub-object n of it (ObjRef.GeometryComponentIndex.Index == n,
//                                                      e.g. segment n of a polyline); the whole object if SubObjectSelect is off
//   Point3d, or a string "x,y,z" (or "x,y")            a point (GetPoint); with a constraint curve the point is pulled
//                                                      onto the curve and PointOnCurve gives that curve and parameter
//   a string "Name" or "Name=Value"                    an option (GetResult.Option): Name is the English or local name
//                                                      (any case); a toggle without a value flips, with a value takes
//                                                      On/Off/true/false or its own words; a list takes a value or its index
//   "" or "enter"                                      Enter: ends a multiple pick; otherwise GetResult.Nothing when
//                                                      AcceptNothing(true) was set, else GetResult.Cancel
//   "cancel", or an empty queue                        GetResult.Cancel (an empty queue ends a multiple pick that has
//                                                      enough objects, as Enter)
// An answer that does not fit the current Get is printed as ignored and the next one is taken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Miss = 7,
        Point = 8, Point2d = 9, Line2d = 10, Rectangle2d = 11, Object = 12, String = 13
    }
}

namespace Rhino.Input.Custom
{
    public static class InputQueue
    {
        static readonly Queue<object> answers = new Queue<object>();
        public static void Enqueue(object answer) => answers.Enqueue(answer);
        public static void Clear() => answers.Clear();
        internal static object Next() => answers.Count > 0 ? answers.Dequeue() : null;
    }

    public class OptionToggle
    {
        internal readonly string OffValue, OnValue;
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
        public bool CurrentValue { get; set; }
    }

    public class CommandLineOption
    {
        internal OptionToggle Toggle;
        internal string[] List;
        public int Index { get; internal set; }
        public string EnglishName { get; internal set; }
        public string LocalName { get; internal set; }
        public int CurrentListOptionIndex { get; internal set; } = -1;

        public override string ToString() =>
            EnglishName + (Toggle != null ? "=" + (Toggle.CurrentValue ? Toggle.OnValue : Toggle.OffValue) : List != null ? "=" + List.ElementAtOrDefault(CurrentListOptionIndex) : "");

        // Sets the option from an answer's value (null: a toggle flips, a list keeps its value).
        internal bool Set(string value)
        {
            if (Toggle != null)
            {
                bool? v = value == null ? !Toggle.CurrentValue
                    : Is(value, Toggle.OnValue, "on", "true", "yes", "1") ? true
                    : Is(value, Toggle.OffValue, "off", "false", "no", "0") ? false : (bool?)null;
                if (v != null) Toggle.CurrentValue = v.Value;
                return v != null;
            }
            if (List == null || value == null) return true;
            int i = Array.FindIndex(List, s => Is(value, s));
            if (i < 0 && !(int.TryParse(value, out i) && i >= 0 && i < List.Length)) return false;
            CurrentListOptionIndex = i;
            return true;
        }

        static bool Is(string value, params string[] words) => words.Any(w => string.Equals(value, w, StringComparison.OrdinalIgnoreCase));
    }

    public abstract class GetBaseClass : IDisposable
    {
        string prompt;
        bool acceptNothing;
        readonly List<CommandLineOption> options = new List<CommandLineOption>();
        CommandLineOption option;
        GetResult result = GetResult.NoResult;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;
        public void AcceptNothing(bool enable) => acceptNothing = enable;

        public int AddOptionToggle(LocalizeStringPair optionName, ref OptionToggle toggleValue) =>
            AddOption(new CommandLineOption { EnglishName = optionName.English, LocalName = optionName.Local, Toggle = toggleValue });
        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
            AddOption(new CommandLineOption { EnglishName = englishOptionName, LocalName = englishOptionName, List = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });

        int AddOption(CommandLineOption o)
        {
            options.Add(o);
            return o.Index = options.Count;
        }

        public CommandLineOption Option() => option;
        public int OptionIndex() => option?.Index ?? -1;
        public Result CommandResult() => result == GetResult.Cancel ? Result.Cancel : result == GetResult.Nothing ? Result.Nothing : Result.Success;
        public void Dispose() { }

        internal GetResult NothingOrCancel => acceptNothing ? GetResult.Nothing : GetResult.Cancel;

        // Takes answers until one fits: take returns NoResult for an answer that doesn't fit.
        internal GetResult Ask(Func<object, GetResult> take, GetResult onEnter, bool showPrompt = true)
        {
            option = null;
            if (showPrompt)
                RhinoApp.WriteLine(prompt + (options.Count > 0 ? " ( " + string.Join("  ", options) + " )" : ""));
            while (true)
            {
                var a = InputQueue.Next();
                if (a == null) return result = onEnter == GetResult.Object ? onEnter : GetResult.Cancel;
                var s = (a as string)?.Trim();
                if (s != null && s.Equals("cancel", StringComparison.OrdinalIgnoreCase)) return result = GetResult.Cancel;
                if (s == "" || string.Equals(s, "enter", StringComparison.OrdinalIgnoreCase)) return result = onEnter;
                if (s != null)
                {
                    var nv = s.Split(new[] { '=' }, 2);
                    var o = options.FirstOrDefault(c => string.Equals(c.EnglishName, nv[0].Trim(), StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(c.LocalName, nv[0].Trim(), StringComparison.OrdinalIgnoreCase));
                    if (o != null && o.Set(nv.Length > 1 ? nv[1].Trim() : null)) { option = o; return result = GetResult.Option; }
                }
                var r = take(a);
                if (r != GetResult.NoResult) return result = r;
                RhinoApp.WriteLine($"(input ignored: {a})");
            }
        }
    }

    public class GetObject : GetBaseClass
    {
        readonly List<ObjRef> picks = new List<ObjRef>();
        bool picked;

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public bool SubObjectSelect { get; set; } = true;
        public bool GroupSelect { get; set; }
        public bool DeselectAllBeforePostSelect { get; set; } = true;
        public bool OneByOnePostSelect { get; set; }
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { }

        public int ObjectCount => picks.Count;
        public ObjRef Object(int index) => picks[index];
        public ObjRef[] Objects() => picks.ToArray();

        public GetResult Get() => GetMultiple(1, 1);

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picks.Clear();
            while (true)
            {
                picked = false;
                var r = Ask(Pick, picks.Count > 0 && picks.Count >= minimumNumber ? GetResult.Object : NothingOrCancel, picks.Count == 0);
                if (r == GetResult.Cancel || r == GetResult.Nothing) picks.Clear();
                if (!picked || (maximumNumber > 0 && picks.Count >= maximumNumber)) return r;
            }
        }

        GetResult Pick(object a)
        {
            var doc = RhinoDoc.ActiveDoc;
            Guid id = Guid.Empty;
            int sub = -1;
            if (a is ObjRef r) { id = r.ObjectId; sub = r.GeometryComponentIndex.Index; }
            else if (a is RhinoObject ro) id = ro.Id;
            else if (a is Guid g) id = g;
            else if (a is string s)
            {
                var parts = s.Trim().Split('#');
                if (!Guid.TryParse(parts[0], out id) || (parts.Length > 1 && !int.TryParse(parts[1], out sub))) return GetResult.NoResult;
            }
            var obj = doc?.Objects.FindId(id);
            if (obj == null || (GeometryFilter != ObjectType.None && (obj.ObjectType & GeometryFilter) == 0)) return GetResult.NoResult;
            picks.Add(new ObjRef(doc, id, SubObjectSelect ? sub : -1));
            picked = true;
            return GetResult.Object;
        }
    }

    public class GetPoint : GetBaseClass
    {
        Curve constraint;
        double t;

        public bool Constrain(Curve curve, bool allowPickingPointOffObject)
        {
            constraint = curve;
            return curve != null;
        }

        public GetResult Get() => Ask(a =>
        {
            Point3d p;
            if (a is Point3d pt) p = pt;
            else if (!(a is string s && TryParse(s, out p))) return GetResult.NoResult;
            if (constraint != null) constraint.ClosestPoint(p, out t);
            return GetResult.Point;
        }, NothingOrCancel);

        // The constraint curve and the parameter of the picked point on it (null without a constraint).
        public Curve PointOnCurve(out double t)
        {
            t = this.t;
            return constraint;
        }

        static bool TryParse(string s, out Point3d p)
        {
            var c = s.Split(',').Select(v => double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            p = c.Length >= 2 && c.Length <= 3 && !c.Any(double.IsNaN) ? new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0) : Point3d.Unset;
            return p.IsValid;
        }
    }
}
