/*
 * When the Add input is true, lets the user pick curves in Rhino and records their object ids in
 * the document string RedLineGuids as a comma-separated list. While picking, a Height option can
 * be changed. The last chosen value is written into the Height field of each picked curve's
 * Properties JSON user string. The stored list is read, extended without duplicates and written
 * back, so earlier ids are kept.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvroNo.Grasshopper
{
    public class GuidAdderComponent : GH_Component
    {
        public GuidAdderComponent()
          : base("GuideAdder", "GA",
              "Запускает команду, которая позволяет выбрать объекты и добавить их Guids в Document User Text",
              "EvroNo", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Add", "Add", "Если true - объект добавляется в набор.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool inputAdd = false;
            if (!DA.GetData(0, ref inputAdd)) return;
            if (!inputAdd) return;

            // Получаем активный документ Rhino
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            // Stays 2800 unless the Height option is changed, and it is only used after the
            // picking loop ends.
            double heightDefault = 2800;

            // Создаем объект для выбора объекта пользователем
            GetObject go = new GetObject();
            go.SetCommandPrompt("Выберите полинии для добавления");
            // Starts at 2800 and is limited to the range 2400 to 3300.
            OptionDouble height = new OptionDouble(2800, 2400, 3300);
            go.AddOptionDouble("Height", ref height);
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.SubObjectSelect = false;
            go.GroupSelect = false;

            while (true)
            {
                // получаем список выбранных пользователем объектов
                GetResult res = go.GetMultiple(1, 0);

                // Cancelling, or any other unsuccessful result, returns before the document is
                // touched.
                if (go.CommandResult() != Result.Success)
                    return;

                // Choosing the Height option returns without a finished pick, so the value is
                // saved and the prompt shown again. For example, setting 3000 and then picking two
                // curves writes Height 3000 into both Properties strings.
                if (res == GetResult.Option)
                {
                    heightDefault = height.CurrentValue;
                    continue;
                }
                else
                {
                    break;
                }
            }

            // Извлекаем данные в document user text
            // Добавляем данные
            string userTextRedLines = doc.Strings.GetValue("RedLineGuids");
            List<string> guids = new List<string>();
            if (userTextRedLines != null)
            {
                //строку в список
                guids.AddRange(userTextRedLines.Split(',').ToList());
            }

            // Обработка выбранных объектов
            foreach (var obj in go.Objects())
            {
                Guid id = obj.ObjectId;
                if (!guids.Contains(id.ToString()))
                {
                    guids.Add(id.ToString());
                }

                RhinoObject rhinoObject = doc.Objects.FindId(id);
                string value = rhinoObject.Attributes.GetUserString("Properties");
                // Curves without a Properties string are still added to the id list but get no
                // height.
                if (value != null)
                {
                    // Десериализуем строку в класс
                    var properties = JsonConvert.DeserializeObject<PolyProps>(value);
                    properties.Height = heightDefault;
                    var propStr = JsonConvert.SerializeObject(properties);
                    rhinoObject.Attributes.SetUserString("Properties", propStr);
                    // The attribute changes reach the document object only after CommitChanges.
                    rhinoObject.CommitChanges();
                }
            }

            string stringRed = string.Join(",", guids);
            RhinoDoc.ActiveDoc.Strings.SetString("RedLineGuids", stringRed);
        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid =>
            new Guid("56820A09-5876-4339-8ED2-5F307C6A90BA");
    }
}
