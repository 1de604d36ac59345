/*
 * Lets the user pick curves or single curve segments in Rhino and records a type for each picked
 * segment in the curve's SegmentsTypes user string. SolveInstance runs only while Run is true and
 * Type is given. It narrows the global selection filter to curves, gets the picks through
 * GetManyObject and groups them by object. It then edits each object's index-to-type map and
 * writes it back through SetObjectAttributeUserString. Choosing Panels removes entries, while
 * other types add or replace them with the name from GetType. Success is set to true only after
 * something was picked and processing finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using Rhino;
using Rhino.ApplicationSettings;

using Rhino.UI;
using Rhino.UI.Gumball;

using Rhino.FileIO;

using EvroNo.Kernel.Segments;
using System.Drawing;

namespace EvroNo.Grasshopper
{
    public class SetSegmentTypeComponent : GH_Component
    {
        public SetSegmentTypeComponent() : base("SetSegmentType", "SetType", "Description", "EvroNo", "Utilities")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Type", "T", "0 - Panels, 1 - Door, 2 - Closet, 3 - Glass", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "S", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int intType = 0;
            bool run = false;

            // Run is checked before Type, so nothing is read or picked while Run is false or
            // unconnected.
            if (!DA.GetData(1, ref run)) return;
            if (!run) return;

            if (!DA.GetData(0, ref intType)) return;

            // The integer is cast without a range check; a value equal to SegmentType.None ends
            // the solve before any pick.
            SegmentType type = (SegmentType)intType;
            if (type == SegmentType.None) return;

            // Установка фильтра выбора
            var storedSelectionFilter = SelectionFilterSettings.GetCurrentState();
            // The global filter is narrowed to curves during the pick and is restored on the empty
            // path and after processing, even when processing throws.
            SelectionFilterSettings.GlobalGeometryFilter = ObjectType.Curve;

            // The call waits until the user finishes picking; sub-object selection lets a single
            // polyline segment be picked, which gives its component index.
            var res = GetManyObject($"Выберите сегменты для назначения типа {type}. Для выбора сегмента полилинии зажмите Ctrl+Shift.", true, ObjectType.Curve, out ObjRef[] rhObjects);

            // A cancelled or empty pick leaves Success unset, and the filter must be restored on
            // this path as well.
            if (res != Rhino.Commands.Result.Success || rhObjects == null)
            {
                RhinoApp.WriteLine("Ничего не выбрано");

                SelectionFilterSettings.UpdateFromState(storedSelectionFilter);
            }
            else
            {
                // Группируем выбранные ссылки на кривые по id
                Dictionary<Guid, List<int>> objGroups = rhObjects.GroupBy(rO => rO.ObjectId).ToDictionary(g => g.Key, g => g.Select(i => i.GeometryComponentIndex.Index).ToList());

                // The finally restores the saved filter even if a lookup or parse throws, in which
                // case Success is not set.
                try
                {
                    // Построчно обрабатываем выбор
                    foreach (KeyValuePair<Guid, List<int>> objGroup in objGroups)
                    {
                        // Находим объект с данным id
                        RhinoObject obj = RhinoDoc.ActiveDoc.Objects.FindId(objGroup.Key);
                    
                        // Читаем юзерстринг типов сегментов
                        string segmentsTypes = obj.Attributes.GetUserString("SegmentsTypes");

                        // Парсим юзерстринг в словарь
                        /*
                         * 1-panel,2-panel,3-door,4-glass и т.д.
                         * Если обрабатывается сегмент до того как для них были созданы типы - юзерстринг типов будет пуст, 
                         * в этих случаях будет использован парсинг в словарь пустых строк
                         */
                        Dictionary<int, string> oldSegmentsTypes = new Dictionary<int, string>();
                        if (segmentsTypes != null)
                        {
                            // Entries have the form index-type, so "1-door,3-glass" parses to {1:
                            // door, 3: glass}; a non-numeric index makes int.Parse throw and a
                            // repeated index makes Add throw.
                            List<string> segments = segmentsTypes.Split(',').ToList();

                            // Если список не пуст, парсим
                            if (segments.Count != 0)
                            {
                                foreach (string segment in segments)
                                {
                                    int index = int.Parse(segment.Split('-').First());
                                    string typeStr = segment.Split('-').Last();
                                    oldSegmentsTypes.Add(index, typeStr);
                                }
                            }
                        }

                        // Edits go straight into the parsed dictionary; both names refer to the
                        // same object.
                        Dictionary<int, string> editedSegmentsTypes = oldSegmentsTypes;

                        // Работаем с объектом только если это кривая или что кастуется в кривую
                        Curve curve = obj.Geometry as Curve;
                        // Non-curve objects are only reported. For curves, each picked index is
                        // applied in turn: with {1: door, 3: glass}, picking 3 and 5 as Door gives
                        // {1: door, 3: door, 5: door}, and picking 3 as Panels gives {1: door}.
                        // The map is then joined back with "panel" passed to Utils.GetUnionString
                        // and stored even when nothing changed.
                        if (curve == null)
                            RhinoApp.WriteLine("Один из выбранных объектов не является кривой.");
                        else
                        {
                            // Перебираем сегменты и причесываем истрию
                            foreach (int index in objGroup.Value)
                            {
                                // Если у нас выбран -1 - значит любой выбранный сегмент из этой кривой (Breps, Surfaces)
                                if (index == -1)
                                {
                                    // если надо стереть - ничего не делаем и сразу переходим к записи данных
                                    if (type == SegmentType.Panels)
                                        editedSegmentsTypes.Clear();

                                    // Leaving the loop ignores the curve's other indices: with
                                    // Panels the map was just cleared, with any other type it is
                                    // written back unchanged.
                                    break;
                                }

                                // Для типов отличных от панелей заменяем существующий или добавляем новый
                                if (type != SegmentType.Panels)
                                    editedSegmentsTypes[index] = GetType(type);
                                // Для панелей удаляем тип
                                else
                                    editedSegmentsTypes.Remove(index);
                            }

                            // Обновляем строку
                            string SegmentsTypes = Utils.GetUnionString(editedSegmentsTypes, "panel");

                            // Сершиалайзим строку обратно в объект (UserString)
                            SetObjectAttributeUserString(obj, "SegmentsTypes", SegmentsTypes);
                        }
                    }
                }
                finally
                {
                    // Назначаем фильтр выбора обратно
                    SelectionFilterSettings.UpdateFromState(storedSelectionFilter);
                }

                // Подтверждаем что выполнили работу
                DA.SetData(0, true);
            }
        }

        #region Supportive method

        /// <summary>
        /// Works on a duplicate of the attributes and commits it with ModifyAttributes in quiet
        /// mode; returns false when the object or its document is null, or when either step fails.
        /// </summary>
        public static bool SetObjectAttributeUserString(Rhino.DocObjects.RhinoObject obj, string key, string value)
        {
            bool rc = false;
            if (null != obj && null != obj.Document)
            {
                Rhino.DocObjects.ObjectAttributes atts = obj.Attributes.Duplicate();
                if (atts.SetUserString(key, value))
                {
                    rc = obj.Document.Objects.ModifyAttributes(obj.Id, atts, true);
                }
            }
            return rc;
        }

        /// <summary>
        /// Wraps a Rhino GetObject prompt that asks for one to five objects, with sub-object picks
        /// and one-by-one post-selection, and returns the command result. rhObjects stays null
        /// unless the result is Success with at least one object, and the GetObject is disposed
        /// before returning.
        /// </summary>
        public static Rhino.Commands.Result GetManyObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;

            Rhino.Input.Custom.GetObject go = new Rhino.Input.Custom.GetObject();
            go.SetCommandPrompt(prompt);
            go.AcceptNothing(acceptNothing);

            go.GeometryFilter = filter;
            go.OneByOnePostSelect = true;
            go.SubObjectSelect = true;

            go.GetMultiple(1, 5);

            Result res = go.CommandResult();
            if (res == Rhino.Commands.Result.Success && go.ObjectCount > 0)
            {
                rhObjects = go.Objects();
            }

            go.Dispose();
            return res;
        }

        /// <summary>
        /// Maps a segment type to the name stored in the user string; None and Panels share
        /// "panel", and any undefined value gives an empty string.
        /// </summary>
        public static string GetType(SegmentType type)
        {
            switch (type)
            {
                case SegmentType.None:
                case SegmentType.Panels:
                    return "panel";
                case SegmentType.Door:
                    return "door";
                case SegmentType.Closet:
                    return "closet";
                case SegmentType.Glass:
                    return "glass";
                default:
                    return "";
            }
        }

        #endregion Supportive method

        public override Guid ComponentGuid => new Guid("B94C32A6-C720-4FB7-8C6B-F1DE66F582FC");
        protected override System.Drawing.Bitmap Icon => null;
    }
}
