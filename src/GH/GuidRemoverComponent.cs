namespace EvroNo.GH
{
    using Grasshopper.Kernel;
    using Rhino.DocObjects;
    using Rhino.Input.Custom;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Компонент для выбора и удаления объектов из документа по Guid.
    /// </summary>
    public class GuidRemoverComponent : GH_Component
    {
        /// <summary>
        /// Конструктор компонента GuidRemoverComponent.
        /// </summary>
        public GuidRemoverComponent()
          : base("GuideRemover", "GR",
              "Запускает команду, которая позволяет выбрать объекты и удалить их из Guids в Document User Text",
              "EvroNo", "Utils")
        {
        }

        /// <summary>
        /// Регистрирует входные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров входа.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Remove", "Remove", "Если true - объект удаляется из набора.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Регистрирует выходные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров выхода.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// This list is never filled or read by the component itself.
        /// </summary>
        public List<Guid> Guids { get; set; } = new List<Guid>();

        /// <summary>
        /// Основной метод выполнения компонента.
        /// </summary>
        /// <param name="DA">Объект для доступа к данным.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool remove = false;
            if (!DA.GetData(0, ref remove))
            {
                return;
            }

            if (!remove)
            {
                return;
            }

            GetObject go = new GetObject();
            {
                go.GeometryFilter = ObjectType.Curve;
                go.SubObjectSelect = false;
                go.GroupSelect = false;
            };
            go.SetCommandPrompt("Выберите кривую для удаления");
            // The command result is not checked; when the user cancels, Objects() gives no ids, so
            // nothing is removed and the string is written back unchanged.
            go.GetMultiple(1, 0);
            List<string> currentGuidsToChange =go.
                Objects().Select(o => o.ObjectId.ToString()).ToList();

            // Получаем значение из строки, сохраненной в документе.
            string value = Rhino.RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            // With no stored list there is nothing to remove, and the document is left untouched.
            if (value == null)
                return;
            List<string> guidsInDocString = value.Split(',').ToList();

            // Проходим по всем GUID, которые должны быть удалены
            foreach (var guid in currentGuidsToChange)
            {
                // Если текущий GUID есть в строке, то удаляем его.
                if (guidsInDocString.Contains(guid))
                {
                    // Remove deletes only the first match, so a duplicate id left in the string
                    // would remain.
                    guidsInDocString.Remove(guid);
                }
            }
            // Преобразуем список обратно в строку.
            string returnedValue = String.Join(",", guidsInDocString);
            // Removing the last id writes an empty string, not a missing key; a later split of it
            // gives one empty entry.
            Rhino.RhinoDoc.ActiveDoc.Strings.SetString("RedLineGuids", returnedValue);
        }

        /// <summary>
        /// Возвращает иконку компонента.
        /// </summary>
        protected override Bitmap Icon => null;

        /// <summary>
        /// Возвращает уникальный идентификатор компонента.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B12FFABE-DAAF-4E02-95D8-44B4D7AA9ABF");
    }
}
