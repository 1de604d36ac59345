namespace EvroNo.GH
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Grasshopper.Kernel;
    using Rhino.Geometry;

    /// <summary>
    /// Параметр Grasshopper для работы с панелями (Panel) и предпросмотра.
    /// </summary>
    public class PanelParameter : GH_PersistentGeometryParam<PanelGoo>, IGH_PreviewObject
    {
        /// <summary>
        /// This field backs Hidden; when it is true, Grasshopper skips this parameter's preview.
        /// </summary>
        private bool m_hidden;

        /// <summary>
        /// Конструктор параметра.
        /// </summary>
        public PanelParameter()
          : base(new GH_InstanceDescription("Panel", "P", "Lorlenia Panel", "EvroNo", "Params")) { }

        protected override Bitmap Icon => null;

        /// <summary>
        /// Указывает, в какой группе панели инструментов Grasshopper отображается параметр.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Уникальный идентификатор компонента.
        /// </summary>
        public override Guid ComponentGuid => new Guid("02FB81D9-165C-42EB-9081-E56960F386C6");

        /// <summary>
        /// Запрос для ввода нескольких значений панели (не поддерживается).
        /// </summary>
        /// <param name="values">Список значений панели.</param>
        /// <returns>Результат запроса.</returns>
        protected override GH_GetterResult Prompt_Plural(ref List<PanelGoo> values)
        {
            // Panels cannot be picked from the viewport, so cancel is returned and persistent data
            // is filled only by code or wires.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Запрос для ввода одного значения панели (не поддерживается).
        /// </summary>
        /// <param name="value">Значение панели.</param>
        /// <returns>Результат запроса.</returns>
        protected override GH_GetterResult Prompt_Singular(ref PanelGoo value)
        {
            // The single-value prompt is disabled in the same way, so set-one returns no panel.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Заглушка для пользовательского элемента меню одного значения.
        /// </summary>
        /// <returns>Элемент меню.</returns>
        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            // The menu entry is invisible, so the context menu offers no manual panel input.
            return new ToolStripMenuItem() { Text = "Not available", Visible = false };
        }

        /// <summary>
        /// Заглушка для пользовательского элемента меню нескольких значений.
        /// </summary>
        /// <returns>Элемент меню.</returns>
        protected override ToolStripMenuItem Menu_CustomMultiValueItem()
        {
            return new ToolStripMenuItem() { Text = "Not available", Visible = false };
        }

        #region IGH_PreviewObject Members

        /// <summary>
        /// Возвращает область обрезки для предпросмотра.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();

        /// <summary>
        /// Отображает меши в окне предпросмотра.
        /// </summary>
        /// <param name="args">Аргументы предпросмотра.</param>
        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // The base helper calls DrawViewportMeshes on each PanelGoo, which draws it shaded
            // white.
            Preview_DrawMeshes(args);
        }

        /// <summary>
        /// Отображает проволочную модель в окне предпросмотра.
        /// </summary>
        /// <param name="args">Аргументы предпросмотра.</param>
        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            // The base helper calls each PanelGoo's wire drawing: mesh edges, the ID and material
            // label, and hole points.
            Preview_DrawWires(args);
        }

        /// <summary>
        /// Возвращает или задает, скрыт ли параметр в предпросмотре.
        /// </summary>
        public bool Hidden { get => m_hidden; set => m_hidden = value; }

        /// <summary>
        /// Определяет, поддерживает ли параметр предпросмотр.
        /// </summary>
        public bool IsPreviewCapable => true;

        #endregion IGH_PreviewObject Members
    }
}
