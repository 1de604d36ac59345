namespace EvroNo.GH
{
    using Grasshopper.Kernel;
    using Newtonsoft.Json;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.Input.Custom;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Компонент для выбора и добавления объектов в документ с заданными Guid.
    /// </summary>
    public class GuidAdderComponent : GH_Component
    {
        /// <summary>
        /// Конструктор компонента GuidAdderComponent.
        /// </summary>
        public GuidAdderComponent()
          : base("GuideAdder", "GA",
              "Запускает команду, которая позволяет выбрать объекты и добавить их Guids в Document User Text",
              "EvroNo", "Utils")
        {
        }

        /// <summary>
        /// Регистрирует входные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров входа.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Add", "Add", "Если true - объект добавляется в набор.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Регистрирует выходные параметры компонента.
        /// </summary>
        /// <param name="pManager">Менеджер параметров выхода.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        #region Methods

        /// <summary>
        /// Основной метод выполнения компонента.
        /// </summary>
        /// <param name="DA">Объект для доступа к данным.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool add = false;
            if (!DA.GetData(0, ref add))
            {
                return;
            }

            if (!add)
            {
                return;
            }

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // A fixed height in the model's units is written into both new and existing
            // properties.
            var height = 2800.0;

            // Выбор объекта
            GetObject go = new GetObject();
            go.SetCommandPrompt("Выберите полинии для добавления");
            go.GeometryFilter = ObjectType.Curve;
            go.SubObjectSelect = false;
            go.GroupSelect = false;
            // The minimum is 1 and the maximum is 0, which means any number of curves; a cancel
            // leaves the stored list unchanged.
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Rhino.Commands.Result.Success)
            {
                return;
            }

            // The document string holds object ids joined by commas, and a missing key or an empty
            // string (GuidRemover's empty list) means the list is empty.
            string value = doc.Strings.GetValue("RedLineGuids");
            List<string> listOfGuids = new List<string>();
            //  Если уже есть значения, то парсим их в список и добавляем их в  listOfGuids
            if (!string.IsNullOrEmpty(value))
            {
                listOfGuids.AddRange(value.Split(',').ToList());

            }

            foreach (var objRef in go.Objects())
            {
                Guid currentObjGuid = objRef.ObjectId;

                // Ids already in the list are skipped so the stored string holds no duplicates.
                if (!listOfGuids.Contains(currentObjGuid.ToString()))
                {
                    listOfGuids.Add(currentObjGuid.ToString());
                }
                RhinoObject obj = doc.Objects.FindId(currentObjGuid);
                // An id that cannot be found ends the whole run early, so the ids list is never
                // saved, not even for curves handled before it.
                if (obj == null)
                    return;
                string jsonString = obj.Attributes.GetUserString("Properties");
                // Curves that have no "Properties" user string are given a default PolyProps,
                // serialized as JSON and stored on the object.
                if (jsonString == null)
                {
                    PolyProps defaultProps = new PolyProps()
                    {
                        Guid = currentObjGuid.ToString(),
                        Height = height,
                        Thickness = 16.6,
                        Seam = 10,
                        vSizes = new List<double> { 891.0, 1220.0, 594.0 },
                        RCornerParam = new RCornerParam(50, 19),
                        Segments = new Dictionary<int, PPSegProp>(),
                        Nodes = new Dictionary<int, PPNode>(),
                        Plinth = 45,
                        Cornice = 30
                    };
                    jsonString = JsonConvert.SerializeObject(defaultProps);
                    obj.Attributes.SetUserString("Properties", jsonString);
                }
                else
                {
                    // On curves that already have properties, only the height is replaced and
                    // the properties are written back.
                    PolyProps polyProps = JsonConvert.DeserializeObject<PolyProps>(jsonString);
                    polyProps.Height = height;
                    obj.Attributes.SetUserString("Properties", JsonConvert.SerializeObject(polyProps));
                }
            }
            string returnedValue = String.Join(",", listOfGuids);
            // The whole list, old ids plus new ones, overwrites the document string.
            Rhino.RhinoDoc.ActiveDoc.Strings.SetString("RedLineGuids", returnedValue);
            return;
        }

        /// <summary>
        /// Возвращает иконку компонента.
        /// </summary>
        protected override Bitmap Icon => null;

        /// <summary>
        /// Возвращает уникальный идентификатор компонента.
        /// </summary>
        public override Guid ComponentGuid => new Guid("56820A09-5876-4339-8ED2-5F307C6A90BA");
        #endregion
    }
}
