/*
 * These tests cover the Google Sheets components: importing support elements from a spreadsheet
 * and sending a panel specification. Each test instance deletes the cached sign-in token folder
 * and the client_secrets.json in the plug-in's Resources folder, and redirects the console into a
 * synchronized StringWriter. Dispose restores the console and writes back any secrets file that
 * existed before. Both tests first run without secrets to check the failed sign-in, then call
 * WriteSecrets and run again. Solve returns the first item of the first output as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvroNo.GH;
using EvroNo.GH.Utilities;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;
using Rhino.Geometry;
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The Google jobs against the local Google replacement: a client_secrets.json of our own in
    /// the plug-in's Resources folder (or none), and no cached sign-in token at the start.
    /// </summary>
    public class GoogleJobsTests : IDisposable
    {
        /// <summary>
        /// Collects command-line text; Synchronized because the send reports from a worker task.
        /// </summary>
        readonly StringWriter console = new StringWriter();
        readonly TextWriter stdout = Console.Out;

        /// <summary>
        /// The Resources path depends on the EvroNo assembly version.
        /// </summary>
        static readonly string Secrets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "McNeel", "Rhinoceros", "packages", "8.0", "EvroNo", typeof(EvroNoInfo).Assembly.GetName().Version.ToString(),
            "Resources", "client_secrets.json");

        /// <summary>
        /// Field initializers run before the constructor body, so an existing secrets file is read
        /// before the constructor deletes it.
        /// </summary>
        readonly string usersSecrets = File.Exists(Secrets) ? File.ReadAllText(Secrets) : null;

        public GoogleJobsTests()
        {
            var token = Path.Combine(Path.GetTempPath(), "googletoken.json");
            // The token path is handled as a directory, and deleting it recursively forces a fresh
            // sign-in.
            if (Directory.Exists(token)) Directory.Delete(token, true);
            File.Delete(Secrets);
            Console.SetOut(TextWriter.Synchronized(console));
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            File.Delete(Secrets);
            // A secrets file is written back only if one existed when the test began.
            if (usersSecrets != null) File.WriteAllText(Secrets, usersSecrets);
        }

        static void WriteSecrets() =>
            File.WriteAllText(Secrets, "{\"installed\":{\"client_id\":\"1-test.apps.googleusercontent.com\",\"client_secret\":\"test-secret\"}}");

        static IList<object> Row(params string[] cells) => cells.Cast<object>().ToList();

        static string Solve(GH_Component component, params object[] inputs)
        {
            var doc = new GH_Document();
            doc.AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
            {
                var items = inputs[i] as object[] ?? new[] { inputs[i] };
                for (int j = 0; j < items.Length; j++)
                    component.Params.Input[i].AddVolatileData(new GH_Path(0), j, items[j]);
            }
            doc.NewSolution(false);
            // Returns null when the component has no output or no data.
            return component.Params.Output.FirstOrDefault()?.VolatileData.AllData(true).FirstOrDefault()?.ToString();
        }

        [Fact]
        public void ImportReadsTheTableSkippingRowsWithoutInstructionId()
        {
            // The user's spreadsheet: a header and three rows, the second without an instruction id.
            var sheets = new SheetsService(new BaseClientService.Initializer
            {
                HttpClientInitializer = new UserCredential("owner", new TokenResponse { Scope = SheetsService.Scope.Spreadsheets })
            });
            // The last row has five cells, so its pack count is absent.
            var table = new[]
            {
                Row("No", "Article", "Name", "Description", "Units", "Pack"),
                Row("1", "A-100", "Bracket", "Wall bracket", "pcs", "50"),
                Row("", "A-200", "Screw", "Screw 4x30", "pcs", "100"),
                Row("3", "", "Profile", "CD profile", "m")
            };
            // The URL of the created spreadsheet is the import's input.
            var url = sheets.Spreadsheets.Create(new Spreadsheet
            {
                Sheets = new List<Sheet> { new Sheet
                {
                    Properties = new SheetProperties { Title = "TableToImport" },
                    Data = new List<GridData> { new GridData { RowData = table.Select(r => new RowData
                    {
                        Values = r.Select(c => new CellData { UserEnteredValue = new ExtendedValue { StringValue = (string)c } }).ToList()
                    }).ToList() } }
                } }
            }).Execute().SpreadsheetUrl;

            // Without the client secrets file the sign-in fails and the solve reports it.
            var failed = new ImportSubSystemElementsComponent();
            // A failed sign-in gives no output.
            Assert.Null(Solve(failed, url, true));
            Assert.Contains("client_secrets.json", failed.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());

            WriteSecrets();
            var json = Solve(new ImportSubSystemElementsComponent(), url, true);
            var elements = JsonConvert.DeserializeObject<List<SupportElType>>(json);
            // The row without an id is skipped; the row without an article is kept, and its
            // missing pack becomes 0.
            Assert.Equal(new[] { "1|A-100|Bracket|Wall bracket|pcs|50", "3||Profile|CD profile|m|0" },
                elements.Select(e => $"{e.InstructionID}|{e.Article}|{e.Name}|{e.Description}|{e.Units}|{e.NumberPerPackage}"));
            // Reported row numbers count the header as row 1.
            Assert.Contains("Отсутствует номер по инструкции у элемента в строке 3", console.ToString());
            Assert.Contains("Отсутствует артикул у элемента в строке 4", console.ToString());
        }

        [Fact]
        public void SpecSenderStoresAndSharesTheSpecification()
        {
            var k = new Kernel();
            var id = k.AddRedLine(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 1500, 0) }));
            k.Build(id);
            var flat = k.Panels.First(p => p.Type == PanelType.Flat);
            var corner = k.Panels.First(p => p.Type == PanelType.Corner);
            // The environment variable overrides the folder where the sheets are stored as JSON.
            var dir = Environment.GetEnvironmentVariable("EVRONO_GOOGLE_DIR") ?? Path.Combine(Path.GetTempPath(), "google-sheets");
            Directory.CreateDirectory(dir);
            string Send()
            {
                // The new spreadsheet is found by comparing the folder before and after the send.
                var before = Directory.GetFiles(dir);
                console.GetStringBuilder().Clear();
                Solve(new SpecSenderComponent(), new object[] { new PanelGoo(flat), new PanelGoo(corner) }, k.SupportTable, true);
                // The send runs on a worker task that reports its end on the command line.
                for (int i = 0; i < 300 && !console.ToString().Contains("пецификаци"); i++) System.Threading.Thread.Sleep(100);
                // The permissions file is ignored; the remaining new file name without .json is
                // the sheet id.
                return Directory.GetFiles(dir).Except(before).Select(Path.GetFileName).SingleOrDefault(f => !f.Contains(".permissions"))?.Replace(".json", "");
            }

            // Without secrets, no sheet is stored.
            Assert.Null(Send());
            Assert.Contains("Login failed: Could not find file", console.ToString());
            Assert.Contains("Ошибка отправки спецификации!", console.ToString());

            WriteSecrets();
            var sheetId = Send();
            // The stored spreadsheet is read back from its JSON file.
            var stored = JsonConvert.DeserializeObject<Spreadsheet>(File.ReadAllText(Path.Combine(dir, sheetId + ".json")));
            Assert.EndsWith(" SP SM SOLTEVIA CENTER ST. PETERSBURG Этап: 0 Блок: 0", stored.Properties.Title);
            Assert.Equal(new[] { "Панели", "Подсистема" }, stored.Sheets.Select(x => x.Properties.Title));
            var share = JsonConvert.DeserializeObject<List<Google.Apis.Drive.v3.Data.Permission>>(File.ReadAllText(Path.Combine(dir, sheetId + ".permissions.json")));
            Assert.Equal("reader anyone", string.Join(";", share.Select(p => p.Role + " " + p.Type)));

            var sheets = new SheetsService(new BaseClientService.Initializer
            {
                HttpClientInitializer = new UserCredential("reader", new TokenResponse { Scope = SheetsService.Scope.Spreadsheets })
            });
            var rows = sheets.Spreadsheets.Values.Get(sheetId, "Панели").Execute().Values.Select(r => r.Cast<string>().ToList()).ToList();
            // Rows 3 and 5 are info rows with the project and stage on the left and panel counts
            // on the right.
            Assert.Equal("Project|Soltevia Center St. Petersburg|Quantity of parts||||||Panel straight||1", string.Join("|", rows[3]));
            Assert.Equal("Stage|0|Total area parts||||||Panel corner||1", string.Join("|", rows[5]));
            // Seam, title, seam, five info rows, seam, two header rows, then one row per panel of
            // 26 cells, 45 hole groups of X/Y/D/Z and 4 closing cells.
            Assert.Equal(13, rows.Count);
            string F(double v) => v.ToString("0.0");
            // Takes the first hole of the named hook as X, Y, D and Z, each formatted "0.0".
            string[] Hole(Panel p, string hook) => p.Hooks.First(h => h.Name == hook).Holes.Take(1)
                .SelectMany(h => new[] { h.CNCPosition.X, h.CNCPosition.Y, h.Diameter, h.ZDepth }).Select(F).ToArray();
            var f = rows[11];
            Assert.Equal(new[] { flat.ID, "s", "1", "1", F(flat.Length), F(flat.Height) }, new[] { f[0], f[2], f[4], f[5], f[8], f[9] });
            // The AS group fills cells 26..29 and the AT group cells 38..41.
            Assert.Equal(Hole(flat, "AS"), f.Skip(26).Take(4));
            Assert.Equal(Hole(flat, "AT"), f.Skip(38).Take(4));
            Assert.Equal(new[] { F(flat.Length), F(flat.Height) }, f.Skip(208));
            // The corner panel is turned for fabrication and has no AT hook.
            var c = rows[12];
            // Cells 8 and 9 hold height and then length, swapped for the turned corner.
            Assert.Equal(new[] { corner.ID, "c", "2", "1", F(corner.Height), F(corner.Length) }, new[] { c[0], c[2], c[4], c[5], c[8], c[9] });
            Assert.Equal(Hole(corner, "AS"), c.Skip(26).Take(4));
            // Cells 38..49 stay empty.
            Assert.All(c.Skip(38).Take(12), v => Assert.Equal("", v));
            // The closing cells still give length and then height, not turned.
            Assert.Equal(new[] { F(corner.Length), F(corner.Height) }, c.Skip(208));

            var sub = sheets.Spreadsheets.Values.Get(sheetId, "Подсистема").Execute().Values;
            Assert.Equal("No|ID|Артикул|Название|Полное название|Кол-во|Ед. изм.|Кол-во упаковок|Ед. изм.", string.Join("|", sub[0]));
            // Each data row is compared to the tables' rows joined by "|" with trailing empty
            // cells trimmed.
            Assert.Equal(k.Tables.SelectMany(t => t.Rows.Cast<System.Data.DataRow>()).Select(r => string.Join("|", r.ItemArray).TrimEnd('|')),
                sub.Skip(1).Select(r => string.Join("|", r)));
            // The subsystem's data rows are as high as the panel rows, under a 75-pixel header.
            Assert.Equal(new[] { 75 }.Concat(Enumerable.Repeat(25, sub.Count - 1)), stored.Sheets[1].Data[0].RowMetadata.Select(r => r.PixelSize ?? 0));
        }
    }
}
