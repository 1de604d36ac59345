/*
 * When Go is true, this component reads columns A to F of the sheet TableToImport from the Google
 * spreadsheet identified by the Url input. It authorizes the user through Google OAuth, using a
 * client secrets file from the package Resources folder and a token cached in the temp folder.
 * Each row after the header becomes a SupportElType record. Rows missing column A or C are
 * skipped; rows missing B or E are kept with a warning. Every problem is printed to the Rhino
 * command line. The records are output as one JSON string, and a sheet with no rows gives an error
 * message and a null output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Util.Store;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino;

namespace EvroNo.Grasshopper.Utilities
{
    public class ImportSubSystemElementsComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ImportSubSystemElementsComponent class.
        /// </summary>
        public ImportSubSystemElementsComponent()
          : base("ImportSubSystemElements", "ISSEl",
              "Description",
              "EvroNo", "Utilities")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Url", "Url", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Go", "G", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "J", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string url = string.Empty;

            bool start = false;
            // Go is read before Url, so the URL is parsed only when a run is requested.
            if (!DA.GetData(1, ref start) || !start) return;

            if (!DA.GetData(0, ref url)) return;

            var id = Utils.ParseUrl(url);

            // Blocks the UI thread until authorization and the request finish; the first run can
            // open a browser for consent. The work runs on a pool thread, so its continuations
            // never wait for the blocked UI thread.
            var json = Task.Run(() => ImportSubSys(id)).GetAwaiter().GetResult();

            DA.SetData(0, json);
        }

        private async Task<string> ImportSubSys(string spreadsheetId)
        {
            Assembly thisAssem = typeof(ImportSubSystemElementsComponent).Assembly;
            AssemblyName thisAssemName = thisAssem.GetName();
            string assemblyName = thisAssemName.Name;
            Version ver = thisAssemName.Version;

            // Resolves to the Rhino 7 package folder for this assembly's name and version, so the
            // secrets file has to ship in that version's Resources folder.
            string resourcesfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "7.0", assemblyName, ver.ToString(), "Resources");

            string secretFile = Path.Combine(resourcesfolder, "client_secrets.json");

            // The token store lives in the user's temp folder, so later runs can reuse a stored
            // consent instead of asking again.
            string credPath = Path.Combine(Path.GetTempPath(), "googletoken.json");

            string[] scopes = { SheetsService.Scope.Spreadsheets };

            // Авторизация пользователя
            UserCredential googleCredential;

            using (var stream = new FileStream(secretFile, FileMode.Open, FileAccess.Read))
            {
                googleCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    GoogleClientSecrets.FromStream(stream).Secrets,
                    scopes,
                    "user",
                    CancellationToken.None,
                    new FileDataStore(credPath, true)
                );
            }

            // Создание сервиса Google Sheets
            var sheetsService = new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = googleCredential
            });


            var sheetName = "TableToImport";
            // Only columns A–F of the sheet named TableToImport are read.
            var cellRange = "A:F";

            // Создание запроса к Google Sheets API
            var spreadsheetRange = $"{sheetName}!{cellRange}";
            var request = sheetsService.Spreadsheets.Values.Get(spreadsheetId, spreadsheetRange);

            // Выполнение запроса к API и получение ответа
            var valueRange = request.Execute();
            var values = valueRange.Values;

            // With no rows at all, null is returned and becomes the Json output.
            if (values == null || values.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No data found.");
                return null;
            }

            // Drops the header row, so the loop sees only data rows.
            values.RemoveAt(0);


            List<SupportElType> supportTypes = new List<SupportElType>();
            List<string> invalidElements = new List<string>();

            for (int i = 0; i < values.Count; i++)
            {
                var elements = values[i].Select(e => e.ToString()).ToList();
                // Rows shorter than six cells are padded with null, so indexes 0–5 are always
                // valid.
                elements = EnsureSize(elements, 6, null);
                if (string.IsNullOrEmpty(elements[0]))
                {
                    // Adding 2 to i gives the sheet's 1-based row number: the first data row (i =
                    // 0) is sheet row 2, just below the header.
                    invalidElements.Add($"Отсутствует номер по инструкции у элемента в строке {i + 2}");
                    continue;
                }

                if (string.IsNullOrEmpty(elements[1]))
                {
                    invalidElements.Add($"Отсутствует артикул у элемента в строке {i + 2}. Элемент добавлен в набор без артикула.");
                }

                // Column C fills Name; if it is missing, the row is skipped.
                if (string.IsNullOrEmpty(elements[2]))
                {
                    invalidElements.Add($"Отсутствует ID элемента в строке {i + 2}.");
                    continue;
                }

                if (string.IsNullOrEmpty(elements[4]))
                {
                    invalidElements.Add($"Отсутствуют единицы измерения у элемента в строке {i + 2}. Элемент добавлен в набор без артикула.");
                }

                var pack = 0;
                // Column F must parse as an integer; a blank or text cell leaves the pack count at
                // 0.
                if (int.TryParse(elements[5], out int newPack))
                {
                    pack = newPack;
                }

                // The columns map as follows: A to InstructionID, B to Article, C to Name, D to
                // Description, E to Units and F to NumberPerPackage.
                var supportType = new SupportElType()
                {
                    InstructionID = elements[0],
                    Article = elements[1],
                    Name = elements[2],
                    Description = elements[3],
                    Units = elements[4],
                    NumberPerPackage = pack
                };

                supportTypes.Add(supportType);
            }

            // Warnings are printed together after all rows have been processed.
            foreach (var invalidElement in invalidElements)
            {
                RhinoApp.WriteLine(invalidElement);
            }

            return JsonConvert.SerializeObject(supportTypes);
        }

        /// <summary>
        /// Pads the given list in place with value until it holds size items, then returns that
        /// same list; longer lists are untouched. For example, a 3-item list with size 6 gains
        /// three values. Before padding, capacity grows to the larger of size and double the old
        /// capacity.
        /// </summary>
        public static List<T> EnsureSize<T>(List<T> list, int size, T value)
        {
            if (list == null) throw new ArgumentNullException("list");
            if (size < 0) throw new ArgumentOutOfRangeException("size");

            int count = list.Count;

            if (count < size)
            {
                int capacity = list.Capacity;

                if (capacity < size) list.Capacity = Math.Max(size, capacity * 2);

                while (count < size)
                {
                    list.Add(value);
                    count++;
                }
            }

            return list;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DA0427C4-6B9C-4BAA-BDF8-281F1272BD9E"); }
        }
    }
}
