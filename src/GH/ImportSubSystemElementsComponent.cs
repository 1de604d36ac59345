/*
 * Reads rows from a Google spreadsheet and outputs them as a JSON list of SupportElType. When Go
 * is true, SolveInstance passes the result of Utils.ParseUrl on the Url input to ImportSubSys as
 * the spreadsheet id and blocks until it finishes. ImportSubSys authorizes with OAuth, reads
 * columns A to F of the sheet named TableToImport, drops the header row and maps each remaining
 * row to an element. EnsureSize pads short rows to six cells so every column index can be read.
 * Problems found in rows are collected and written to the Rhino command line after all rows are
 * read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Util.Store;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization;

using Rhino;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using static Google.Apis.Requests.BatchRequest;
using System.Reflection.Metadata;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;
using Google.Apis.Requests;
using System.Data;


namespace EvroNo.GH
{
    /// <summary>
    /// One imported row: column A goes to InstructionID, B to Article, C to Name, D to Description,
    /// E to Units and F to NumberPerPackage. Newtonsoft serializes these public properties into the
    /// component's output.
    /// </summary>
    public struct SupportElType
    {
        public string InstructionID { get; set; }
        public string Name { get; set; }
        public string Article { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public int NumberPerPackage { get; set; }
        public SupportElType(string name,int number, string instructionID, string article, string description, string units, int package)
        {
            Name = name;
            InstructionID = instructionID;
            Article = article;
            Description = description;
            Units = units;
            NumberPerPackage = package;
        }
    }
}

namespace EvroNo.GH.Utilities
{
    public class ImportSubSystemElementsComponent : GH_Component
    {
        public ImportSubSystemElementsComponent()
          : base(
                "ImportSubSystemElements",
                "ISSEl",
                "Description",
                "EvroNo", "Utilities")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Url", "Url", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Go", "G", "", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Json", "J", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string url = string.Empty;
            bool go = false;

            // Go is read before Url, so nothing is parsed or fetched until Go is connected and
            // true.
            if (!DA.GetData(1, ref go)) { return; }
            if (!go) { return; }

            if (!DA.GetData(0, ref url)) { return; }
            string id = Utils.ParseUrl(url);
            // The Grasshopper solve waits here until the request finishes. A null result from
            // ImportSubSys when the sheet has no rows is passed on to the output.
            string res = ImportSubSys(id).GetAwaiter().GetResult();
            DA.SetData(0, res);
        }
        private async Task<string> ImportSubSys(string spreadsheetId)
        {
            var currentAssembly = typeof(ImportSubSystemElementsComponent).Assembly;

            string asmName = currentAssembly.GetName().Name;
            Version? asmVersion = currentAssembly.GetName().Version;

            // Путь к папке пакетов Rhino 8    
            var packagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "8.0", asmName, asmVersion.ToString());

            // Получить файл client secrets
            string CredPath = Path.Combine(packagesPath, "Resources", "client_secrets.json");
                
            // FileDataStore uses this temp path as a folder that caches the authorized token,
            // because the second argument is true. Later runs reuse that token instead of asking
            // the user again.
            string token = Path.Combine(Path.GetTempPath(), "googletoken.json");

            string[] scopes = new string[] { SheetsService.Scope.Spreadsheets };

            UserCredential credential;
            using (FileStream stream = new FileStream(CredPath, FileMode.Open, FileAccess.Read))
            {
               // On a run with no stored token, the broker asks the user to sign in through the
               // browser. The "user" argument is the key of the entry in the token store.
               credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(GoogleClientSecrets.FromStream(stream).Secrets, scopes, "user", CancellationToken.None, new FileDataStore(token, true)).ConfigureAwait(false);
            }

                SheetsService service = new SheetsService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential
                }) ;

            string sheetName = "TableToImport";
            string range = "A:F";

            // Gives TableToImport!A:F, which is every row of the first six columns.
            string fullRange = sheetName + "!" + range;

            // The Sheets API leaves out trailing empty cells, so a row can hold fewer than six
            // values. The null check below covers a response with no rows.
            IList<IList<Object>> values = service.Spreadsheets.Values.Get(spreadsheetId, fullRange).Execute().Values;


            if (values == null || values.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No data found.");
                return null;
            }

            // Drops the header row. After this, list index i is sheet row i + 2, which is the
            // number shown in the messages (index 0 is row 2).
            values.RemoveAt(0);
            List<SupportElType> elements = new List<SupportElType>();

            List<string> MessageList = new List<string>();

            for (int i = 0; i < values.Count; i++)
            {
                List<string> cells = values[i].Select(e => e.ToString()).ToList();

                // Pads missing trailing cells with null. string.IsNullOrEmpty treats these as
                // empty, and int.TryParse fails on them, which leaves the count at 0.
                cells = EnsureSize(cells, 6, null);


                // A row without an instruction number in column A is reported and skipped.
                if (string.IsNullOrEmpty(cells[0]))
                {
                    MessageList.Add($"Отсутствует номер по инструкции у элемента в строке {i + 2}");
                }
                else
                {
                   

                    // A missing article only adds a message; the row is still imported.
                    if (string.IsNullOrEmpty(cells[1]))
                    {
                        MessageList.Add($"Отсутствует артикул у элемента в строке {i + 2}. Элемент добавлен в набор без артикула.");
                    }

                    // A row without the ID in column C is reported and not added.
                    if (string.IsNullOrEmpty(cells[2]))
                    {
                        MessageList.Add($"Отсутствует ID элемента в строке {i + 2}.");
                    }
                    else
                    {
                        // Missing units are reported, but the element is still added.
                        if (string.IsNullOrEmpty(cells[4]))
                        {
                            MessageList.Add($"Отсутствуют единицы измерения у элемента в строке {i + 2}. Элемент добавлен в набор без артикула.");
                        }
                        int number = 0;
                        // Column F must parse as a whole int. Text such as 12.5 or an empty cell
                        // leaves NumberPerPackage at 0.
                        if (int.TryParse(cells[5], out int res))
                            number = res;
                        SupportElType el = new SupportElType { InstructionID = cells[0], Article = cells[1], Name = cells[2], Description = cells[3], Units = cells[4], NumberPerPackage = number };
                        elements.Add(el);
                    }

                }
            }

            foreach (var message in MessageList)
            {
                RhinoApp.WriteLine(message);
            }

            // If every row was skipped, the empty list serializes to [].
            return JsonConvert.SerializeObject(elements);
        }
        /// <summary>
        /// Grows list in place to at least size items by appending value, and returns the same
        /// instance. A list that is already longer is left as it is. For a row of 4 cells and size
        /// 6, two values are appended. Capacity is raised once, to the larger of size and twice the
        /// old capacity, so the appends do not reallocate one at a time.
        /// </summary>
        public static List<T> EnsureSize<T>(List<T> list, int size, T value)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            if (size < 0)
                throw new ArgumentOutOfRangeException("size");

            int count = list.Count;
            if (count < size)
            {
                int capacity = list.Capacity;
                if (capacity < size)
                    list.Capacity = Math.Max(size, capacity * 2);

                while (count < size)
                {
                    list.Add(value);
                    count++;
                }
            }

            return list;
        }
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("DA0427C4-6B9C-4BAA-BDF8-281F1272BD9E");
    }
}
