using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EvroNo
{
    public class SetVSizesComponent : GH_Component
    {
        public SetVSizesComponent()
          : base("SetVSizes", "SetVS", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input order sets the indices SolveInstance reads: 0 ids, 1 heights, 2 run.
            pManager.AddTextParameter("Guids", "G", "", GH_ParamAccess.list);
            pManager.AddTextParameter("ValList", "V", "", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Проверяем кнопку Run
            bool run = false;
            // Nothing is done unless Run is connected and true.
            if (!DA.GetData(2, ref run) || !run) return;

            // Получаем гуиды и список высот панелей
            List<string> guids = new List<string>();
            List<string> valStrList = new List<string>(); // Список высот считанных плитов 

            // An empty id or height list ends the solve with no message.
            if (!DA.GetDataList(0, guids) || guids.Count == 0) return;
            if (!DA.GetDataList(1, valStrList) || valStrList.Count==0) return;


            // Преобразуем список высот в List<double>
            List<double> vSizes = new List<double>();

            foreach (var vStr in valStrList)
            {
                // One unparseable height stops the whole run before any object is touched, so
                // every curve gets either the full new list or nothing. Parsing follows the
                // current culture's decimal separator.
                if(Double.TryParse(vStr, out double value))
                {
                    vSizes.Add(value);
                }
                else
                {
                    RhinoApp.WriteLine("Некорректные значения высот! Назначение не произошло!");
                    return;
                }
            }


            foreach (var guidStr in guids)
            {
                if (!Guid.TryParse(guidStr, out Guid guid)) continue; //Получаем guid из строки

                RhinoObject obj = RhinoDoc.ActiveDoc.Objects.FindId(guid); //Получаем объект по его guid

                // Unreadable ids and ids with no matching object in the active document are
                // skipped without a message.
                if (obj != null)
                {
                    string existingJson = obj.Attributes.GetUserString("Properties"); //Получение словаря со свойствами в виде json строки
                    // Objects without properties are not red lines and are skipped like missing ones.
                    if (string.IsNullOrEmpty(existingJson)) continue;

                    PolyProps props = JsonConvert.DeserializeObject<PolyProps>(existingJson); //Десериализуем json в объект словаря свойств

                    // A fresh copy per object keeps the curves from sharing one list instance.
                    props.vSizes = new List<double>(vSizes); // Заменяем список vSizes

                    string newJson = JsonConvert.SerializeObject(props); //Сериализуем обновленный словарь

                    // The attributes are edited on a duplicate and then written back through the
                    // object table, so the change goes through the document.
                    var newAttributes = obj.Attributes.Duplicate(); //Копируем

                    bool success = newAttributes.SetUserString("Properties", newJson); //Назначаем строку с обновленным словарем пользовательским атрибутам

                    if (success)
                    {
                        obj.Document.Objects.ModifyAttributes(obj.Id, newAttributes, quiet: true); //Обновляем существующий объект обновленными атрибутами 
                    }

                    RhinoApp.WriteLine("Высоты панелей для кривой " + guidStr + " изменены на " + string.Join(":", vSizes));
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// This id must never change, or saved definitions will no longer find this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5235D9D8-02B9-44D9-99D5-8649CBAE0215");
    }
}
