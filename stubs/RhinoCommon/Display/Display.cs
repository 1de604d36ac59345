// Stand-in for RhinoCommon (the Rhino host SDK), written for this project: Rhino.Display. The
// DisplayPipeline draws nothing; it records each Draw* call in Drawn (kind, colour, text) so a run can
// show what was drawn. Views and viewports keep the settings made on them; display modes are
// "Wireframe", "Shaded" and "Rendered".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        public class Record
        {
            internal Record(string kind, Color color, string text) { Kind = kind; Color = color; Text = text; }
            public string Kind { get; }
            public Color Color { get; }
            public string Text { get; }
            public override string ToString() => $"{Kind} [{Color.Name}] {Text}";
        }

        public List<Record> Drawn { get; } = new List<Record>();
        void Add(string kind, Color color, string text) => Drawn.Add(new Record(kind, color, text));

        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) =>
            Add("2dRectangle", strokeColor, $"{rectangle.X},{rectangle.Y} {rectangle.Width}x{rectangle.Height} fill {fillColor.Name}");
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) =>
            Add("2dText", color, text);
        public void Draw3dText(Text3d text, Color color) => Add("3dText", color, text.Text);
        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface, bool bold, bool italic,
            TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment) => Add("3dText", color, text);
        public void DrawAnnotation(AnnotationBase annotation, Color color) => Add("Annotation", color, $"{annotation?.GetType().Name} {annotation?.PlainText}");
        public void DrawCircle(Circle circle, Color color) => Add("Circle", color, $"center {circle.Center} radius {circle.Radius}");
        public void DrawCurve(Curve curve, Color color) => DrawCurve(curve, color, 1);
        public void DrawCurve(Curve curve, Color color, int thickness) => Add("Curve", color, curve?.GetType().Name);
        public void DrawLine(Line line, Color color, int thickness) => Add("Line", color, line.ToString());
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Add("MeshShaded", material?.Diffuse ?? Color.Empty, "Mesh");
        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color) =>
            Add("Points", color, $"{points.Count()} {style}");

        // Approximate: characters 0.6 of the height wide, one line per text line.
        public Rectangle Measure2dText(string text, Point2d definitionPoint, bool middleJustified, double rotationRadians, int height, string fontFace)
        {
            var lines = (text ?? "").Split('\n');
            int w = (int)Math.Ceiling(lines.Max(l => l.Length) * height * 0.6), h = lines.Length * height;
            int x = (int)definitionPoint.X - (middleJustified ? w / 2 : 0), y = (int)definitionPoint.Y - (middleJustified ? h / 2 : 0);
            return new Rectangle(x, y, w, h);
        }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public Color Diffuse { get; set; } = Color.White;
        public double Transparency { get; set; }
        public bool IsTwoSided { get; set; }
    }

    public enum PointStyle { Simple = 0, ControlPoint = 1, ActivePoint = 2, Square = 3, Circle = 4, Triangle = 5, Heart = 6 }

    public class DisplayPipelineAttributes
    {
        public enum FrameBufferFillMode { DefaultColor = 1, SolidColor = 2, Gradient2Color = 3, Gradient4Color = 4, Bitmap = 5, Renderer = 6, Transparent = 7 }

        public class ViewDisplayAttributes
        {
            public bool DrawGrid { get; set; } = true;
            public bool DrawGridAxes { get; set; } = true;
        }

        public class MeshDisplayAttributes
        {
            public int MeshWireThickness { get; set; } = 1;
            public bool ShowMeshWires { get; set; }
        }

        public FrameBufferFillMode FillMode { get; set; } = FrameBufferFillMode.DefaultColor;
        internal Color FillColor = Color.Empty;
        public ViewDisplayAttributes ViewSpecificAttributes { get; } = new ViewDisplayAttributes();
        public MeshDisplayAttributes MeshSpecificAttributes { get; } = new MeshDisplayAttributes();
        public void SetFill(Color color) => FillColor = color;
    }

    public class DisplayModeDescription
    {
        static readonly List<DisplayModeDescription> modes =
            new[] { "Wireframe", "Shaded", "Rendered" }.Select(n => new DisplayModeDescription { EnglishName = n }).ToList();

        /// <summary>
        /// A new Guid is made each run, so a mode's Id does not match between runs. Rhino's
        /// built-in Wireframe, Shaded and Rendered modes keep fixed ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public string EnglishName { get; private set; }
        public DisplayPipelineAttributes DisplayAttributes { get; } = new DisplayPipelineAttributes();

        public static DisplayModeDescription[] GetDisplayModes() => modes.ToArray();
        public static DisplayModeDescription FindByName(string englishName) =>
            modes.FirstOrDefault(m => string.Equals(m.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// Stores nothing. DisplayAttributes is edited in place on the shared description, so
        /// changes count before this call. The call only reports whether the mode is one of the
        /// three listed. Rhino needs this call to keep changes made to a mode's attributes.
        /// </summary>
        public static bool UpdateDisplayMode(DisplayModeDescription displayMode) => modes.Contains(displayMode);
    }

    public class RhinoView
    {
        internal RhinoView(string name) { MainViewport = new RhinoViewport(name); }
        public RhinoViewport MainViewport { get; }
        public RhinoViewport ActiveViewport => MainViewport;
        public bool Maximized { get; set; }
    }

    public class RhinoViewport
    {
        ConstructionPlane cplane;
        internal RhinoViewport(string name)
        {
            Name = name;
            cplane = new ConstructionPlane { Name = name };
            DisplayMode = DisplayModeDescription.FindByName(name == "Perspective" ? "Shaded" : "Wireframe");
        }

        public string Name { get; }
        public bool ConstructionGridVisible { get; set; } = true;
        public bool ConstructionAxesVisible { get; set; } = true;
        public DisplayModeDescription DisplayMode { get; set; }
        public ConstructionPlane GetConstructionPlane() => cplane;
        public void SetConstructionPlane(ConstructionPlane cplane) => this.cplane = cplane;
        internal BoundingBox ZoomedBox = BoundingBox.Empty;
        /// <summary>
        /// Moves no camera. It only keeps the box in ZoomedBox and returns whether the box is
        /// valid.
        /// </summary>
        public bool ZoomBoundingBox(BoundingBox box) { ZoomedBox = box; return box.IsValid; }
    }
}
