/*
 * When the Remove input is true, lets the user pick curves and deletes their object ids from the
 * comma-separated RedLineGuids document string. The picked ids are collected first. The stored
 * string is then split, filtered and joined back, so ids that were not picked keep their order.
 * When the document has no RedLineGuids string, nothing is written.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvroNo.Grasshopper
{
    public class GuidRemoverComponent : GH_Component
    {
        public List<Guid> Guids { get; set; } = new List<Guid>();

        public GuidRemoverComponent()
          : base("GuideRemover", "GR",
              "Запускает команду, которая позволяет выбрать объекты и удалить их из Guids в Document User Text",
              "EvroNo", "Utils")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Remove", "Remove", "Если true - объект удаляется из набора.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool inputRemove = false;
            if (!DA.GetData(0, ref inputRemove)) return;
            if (!inputRemove) return;

            // Создаем объект для выбора объекта пользователем
            GetObject go = new GetObject();
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.SubObjectSelect = false;
            go.GroupSelect = false;
            go.SetCommandPrompt("Выберите кривую для удаления");

            // получаем список выбранных пользователем объектов
            go.GetMultiple(1, 0);
            // Ids are compared as strings in the Guid.ToString format that GuidAdderComponent
            // stores.
            List<string> guidRemoves = go.Objects().Select(o => o.ObjectId.ToString()).ToList();

            // Проверяем user text на наличие наших guids
            string value = RhinoDoc.ActiveDoc.Strings.GetValue("RedLineGuids");
            if (value == null)
            {
                // Словарь не сохранен с данным ключом в Document User Text
            }
            else
            {
                List<string> guids = value.Split(',').ToList();
                foreach (var removeGuid in guidRemoves)
                {
                    if (guids.Contains(removeGuid))
                    {
                        // Remove drops only the first match, and the adder never stores an id
                        // twice. For example, stored a,b,c with b picked is saved as a,c.
                        guids.Remove(removeGuid);
                    }
                }
                string stringRed = string.Join(",", guids);
                // If every stored id is removed, an empty string is saved under the key and the
                // key itself is kept.
                RhinoDoc.ActiveDoc.Strings.SetString("RedLineGuids", stringRed);
            }
        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid =>
            new Guid("B12FFABE-DAAF-4E02-95D8-44B4D7AA9ABF");
    }
}
