/*
 * Wraps a Panel so Grasshopper can store it, validate it, cast it and preview it. The panel's Mesh
 * drives the bounding boxes and the viewport drawing. Its Surface drives the casts to surface,
 * brep, curve and number, and also the transform and morph operations. Nearly every member checks
 * for a null Value first and falls back to an empty box, a null result or a default target.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;
using System.Linq;

namespace EvroNo.GH
{
    /// <summary>
    /// Обертка для класса <see cref="Panel"/> для работы в Grasshopper.
    /// </summary>
    public class PanelGoo : GH_GeometricGoo<Panel>, IGH_PreviewData
    {
        #region Constructors

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public PanelGoo()
        {
            // A fresh Panel is created so that a default-constructed goo never starts with a null
            // Value.
            this.Value = new Panel();
        }

        /// <summary>
        /// Конструктор, принимающий панель.
        /// </summary>
        /// <param name="panel">Панель.</param>
        public PanelGoo(Panel panel)
        {
            // A null argument is replaced by an empty Panel, so the constructor never leaves Value
            // null.
            if (panel == null)
            {
                panel = new Panel();
            }
            this.Value = panel;
        }

        #endregion Constructors

        #region IGH_GeometricGoo overrides

        /// <summary>
        /// Возвращает копию текущей панели.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicatePanel();
        }

        /// <summary>
        /// Создает копию текущей панели.
        /// </summary>
        /// <returns>Копия панели.</returns>
        public PanelGoo DuplicatePanel()
        {
            // The copy comes from Panel.Duplicate. A null Value yields a new empty Panel rather
            // than a null goo.
            return new PanelGoo(this.Value == null ? new Panel() : this.Value.Duplicate());
        }

        /// <summary>
        /// Проверяет корректность входных данных.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (this.Value == null)
                {
                    return false;
                }
                // Validity is delegated entirely to Panel.IsValid once a Value exists.
                return this.Value.IsValid;
            }
        }

        /// <summary>
        /// Возвращает сообщение, описывающее причину недействительности панели.
        /// </summary>
        public override string IsValidWhyNot
        {
            get
            {
                if (this.Value == null)
                {
                    return "No internal Panel instance";
                }
                // An empty string signals a valid panel. The two texts distinguish a missing
                // instance from an invalid one.
                if (this.Value.IsValid)
                {
                    return string.Empty;
                }
                return "Invalid Panel instance";
            }
        }

        /// <summary>
        /// Возвращает строковое представление объекта Panel.
        /// </summary>
        public override string ToString()
        {
            return this.Value == null ? "Null Panel" : $"Panel {this.Value.ID} ({this.Value.Material.Name}) {this.Value.Position.System.ToString()}";
        }

        /// <summary>
        /// Возвращает имя типа объекта.
        /// </summary>
        public override string TypeName
        {
            get
            {
                // The type name follows the Panel class name rather than a fixed string.
                return typeof(Panel).Name;
            }
        }

        /// <summary>
        /// Возвращает описание типа объекта.
        /// </summary>
        public override string TypeDescription
        {
            get
            {
                return "Панель Lorlenia";
            }
        }

        /// <summary>
        /// Возвращает ограничивающую рамку текущей панели.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                if (this.Value == null)
                {
                    return BoundingBox.Empty;
                }
                // A panel without a mesh reports an empty box even if it has a surface, because
                // only the mesh is measured.
                if (this.Value.Mesh == null)
                {
                    return BoundingBox.Empty;
                }
                return this.Value.Mesh.GetBoundingBox(true);
            }
        }

        /// <summary>
        /// Возвращает ограничивающую рамку с учетом преобразования.
        /// </summary>
        /// <param name="xform">Матрица преобразования.</param>
        /// <returns>Ограничивающая рамка.</returns>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (this.Value == null)
            {
                return BoundingBox.Empty;
            }
            if (this.Value.Mesh == null)
            {
                return BoundingBox.Empty;
            }
            // The mesh is measured under the transform without being changed.
            return this.Value.Mesh.GetBoundingBox(xform);
        }

        /// <summary>
        /// Приведение к заданному типу.
        /// </summary>
        /// <typeparam name="Q">Целевой тип.</typeparam>
        /// <param name="target">Результат преобразования.</param>
        /// <returns>True, если преобразование возможно.</returns>
        public override bool CastTo<Q>(out Q target)
        {
            // The branches are tested in order and the first assignable one wins. For example, Q =
            // object matches here and receives the Panel itself. When Value is null, the method
            // still returns true with a default target.
            if (typeof(Q).IsAssignableFrom(typeof(Panel)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else
                {
                    target = (Q)(object)this.Value;
                }
                return true;
            }

            // In this and the following geometry branches, a missing Surface also produces true
            // with a default target.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Surface)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else if (this.Value.Surface == null)
                {
                    target = default;
                }
                else
                {
                    // The GH_Surface wraps the panel's own Surface object.
                    target = (Q)(object)new GH_Surface(this.Value.Surface);
                }
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Brep)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else if (this.Value.Surface == null)
                {
                    target = default;
                }
                else
                {
                    // The surface is converted to a brep, and its first face is given the panel's
                    // Thickness by Utils.PanelBrepFromSurface.
                    target = (Q)(object)new GH_Brep(Utils.PanelBrepFromSurface(this.Value.Surface.ToBrep().Faces[0], this.Value.Thickness));
                }
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Mesh)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else if (this.Value.Surface == null)
                {
                    target = default;
                }
                else
                {
                    // The result wraps Value.Mesh, although the guard above checks only Surface.
                    target = (Q)(object)new GH_Mesh(this.Value.Mesh);
                }
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Curve)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else if (this.Value.Surface == null)
                {
                    target = default;
                }
                else
                {
                    // The first naked edge curve of the brep is used as the outline, and holes and
                    // other edges are discarded.
                    target = (Q)(object)new GH_Curve(this.Value.Surface.ToBrep().DuplicateNakedEdgeCurves(true, false)[0]);
                }
                return true;
            }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number)))
            {
                if (this.Value == null)
                {
                    target = default;
                }
                else if (this.Value.Surface == null)
                {
                    target = default;
                }
                else
                {
                    // The number is the value returned by Panel.CalculateSquare.
                    target = (Q)(object)new GH_Number(this.Value.CalculateSquare());
                }
                return true;
            }
            // Any type not listed above fails the cast.
            target = default;
            return false;
        }

        /// <summary>
        /// Установка значения панели.
        /// </summary>
        /// <param name="source">Исходное значение.</param>
        /// <returns>True, если установка прошла успешно.</returns>
        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }

            // Only a Panel or a subclass of Panel is accepted. The reference is stored as is, and
            // every other source type is refused.
            if (typeof(Panel).IsAssignableFrom(source.GetType()))
            {
                this.Value = (Panel)source;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Преобразует (трансформирует) панель с использованием заданной матрицы трансформации.
        /// </summary>
        /// <param name="xform">Матрица трансформации.</param>
        /// <returns>Трансформированная панель.</returns>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // The result is a GH_Brep, not a PanelGoo, so the transformed output no longer carries
            // the panel's ID, mesh or holes.
            if (this.Value == null)
                return null;
            if (this.Value.Surface == null)
                return null;
            // ToBrep makes a new brep, so the transform leaves the panel's own surface unchanged.
            var brep = this.Value.Surface.ToBrep();
            brep.Transform(xform);
            return new GH_Brep(brep);
        }

        /// <summary>
        /// Преобразует панель с использованием пространственной деформации.
        /// </summary>
        /// <param name="xmorph">Пространственная деформация.</param>
        /// <returns>Деформированная панель.</returns>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (this.Value == null)
                return null;
            if (this.Value.Surface == null)
                return null;
            var brep = this.Value.Surface.ToBrep();
            // As in Transform, the morph acts on a new brep and returns it as a GH_Brep.
            xmorph.Morph(brep);
            return new GH_Brep(brep);
        }

        #endregion IGH_GeometricGoo overrides

        #region IGH_PreviewData Members

        /// <summary>
        /// Определяет область обрезки для панели.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                // The clipping box reuses Boundingbox, so a panel without a mesh clips to an empty
                // box.
                return Boundingbox;
            }
        }

        /// <summary>
        /// Отображает проволочную модель панели.
        /// </summary>
        /// <param name="args">Аргументы предварительного просмотра.</param>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (this.Value == null)
            {
                return;
            }

            if (this.Value.Mesh != null)
            {
                // Each edge returned by Utils.GetUnweldedEdges is drawn as a one-pixel black line.
                foreach (var line in Utils.GetUnweldedEdges(this.Value.Mesh))
                {
                    args.Pipeline.DrawLine(line, Color.Black, 1);
                }

                var color = System.Drawing.Color.Black;
                // The verticalPlane flag chooses the label layout. With ID 7 and material X, a
                // vertical plane gives "7 (X)" and any other plane gives "7" and "(X)" on two
                // lines.
                var plane = this.Value.GetSurfaceCenterPlane(out bool verticalPlane);
                string label = string.Empty;
                if (verticalPlane)
                {
                    label = this.Value.ID + " (" + this.Value.Material.Name + ")";
                }
                else
                {
                    label = this.Value.ID + "\n(" + this.Value.Material.Name + ")";
                }
                // The label is drawn at height 20 in Arial, centred both ways on the plane from
                // GetSurfaceCenterPlane.
                args.Pipeline.Draw3dText(label, color, plane, 20, "Arial", false, false, Rhino.DocObjects.TextHorizontalAlignment.Center, Rhino.DocObjects.TextVerticalAlignment.Middle);

                // Each hole is marked as a small black circle at the Origin of its key.
                args.Pipeline.DrawPoints(this.Value.GetAllHoles().Select(p => p.Key.Origin), Rhino.Display.PointStyle.Circle, 1, Color.Black);
            }
        }

        /// <summary>
        /// Отображает меш панели.
        /// </summary>
        /// <param name="args">Аргументы предварительного просмотра.</param>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // As in DrawViewportWires, a panel without a mesh draws nothing.
            if (this.Value?.Mesh == null)
                return;
            // A new white material is built on every redraw and used to shade the mesh.
            var displayMaterial = new Rhino.Display.DisplayMaterial(System.Drawing.Color.White);
            args.Pipeline.DrawMeshShaded(this.Value.Mesh, displayMaterial);
        }

        #endregion IGH_PreviewData Members
    }
}
