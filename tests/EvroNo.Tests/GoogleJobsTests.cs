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
using Xunit;

namespace EvroNo.Tests
{
    /// <summary>
    /// The Google jobs against the local Google replacement: a client_secrets.json of our own in
    /// the plug-in's Resources folder (or none), and no cached sign-in token at the start.
    /// </summary>
    public class GoogleJobsTests : IDisposable
    {
        readonly StringWriter console = new StringWriter();
        readonly TextWriter stdout = Console.Out;

        static readonly string Secrets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "McNeel", "Rhinoceros", "packages", "8.0", "EvroNo", typeof(EvroNoInfo).Assembly.GetName().Version.ToString(),
            "Resources", "client_secrets.json");

        public GoogleJobsTests()
        {
            var token = Path.Combine(Path.GetTempPath(), "googletoken.json");
            if (Directory.Exists(token)) Directory.Delete(token, true);
            Console.SetOut(TextWriter.Synchronized(console));
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            File.Delete(Secrets);
        }

        static void WriteSecrets() =>
            File.WriteAllText(Secrets, "{\"installed\":{\"client_id\":\"1-test.apps.googleusercontent.com\",\"client_secret\":\"test-secret\"}}");

        static IList<object> Row(params string[] cells) => cells.Cast<object>().ToList();

        static string Solve(GH_Component component, params object[] inputs)
        {
            var doc = new GH_Document();
            doc.AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
                component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            doc.NewSolution(false);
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
            var table = new[]
            {
                Row("No", "Article", "Name", "Description", "Units", "Pack"),
                Row("1", "A-100", "Bracket", "Wall bracket", "pcs", "50"),
                Row("", "A-200", "Screw", "Screw 4x30", "pcs", "100"),
                Row("3", "", "Profile", "CD profile", "m")
            };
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
            Assert.Null(Solve(failed, url, true));
            Assert.Contains("client_secrets.json", failed.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());

            WriteSecrets();
            var json = Solve(new ImportSubSystemElementsComponent(), url, true);
            var elements = JsonConvert.DeserializeObject<List<SupportElType>>(json);
            Assert.Equal(new[] { "1|A-100|Bracket|Wall bracket|pcs|50", "3||Profile|CD profile|m|0" },
                elements.Select(e => $"{e.InstructionID}|{e.Article}|{e.Name}|{e.Description}|{e.Units}|{e.NumberPerPackage}"));
            Assert.Contains("Отсутствует номер по инструкции у элемента в строке 3", console.ToString());
            Assert.Contains("Отсутствует артикул у элемента в строке 4", console.ToString());
        }
    }
}
