/*
 * Builds a two-tab Google Sheets spreadsheet from a list of panels and a list of subsystem data
 * tables, creates it through the Sheets API, shares it read-only through the Drive API and opens
 * its URL in the default browser. SpecSendAsync drives the whole process: it authorizes, asks
 * CreateSpreadsheetAsync for the body, and that method reads project parameters from the active
 * Rhino document and hands each tab to its own Construct method. The panel tab is built top to
 * bottom by Add helpers that append RowData to one shared list, so their call order fixes every
 * row index. Row heights, merge ranges and the grid's row count are computed separately and must
 * stay in step with that order. Column positions work the same way: they follow from the order of
 * the header groups and the order of values that each data row emits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Diagnostics;
using System.Data;

using Grasshopper.Kernel;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util.Store;

using EvroNo.Kernel;
using EvroNo.Kernel.Panels;
using Rhino;
using EvroNo.Sheets;


namespace EvroNo.GH
{
    /// <summary>
    /// Holds only static methods and no fields, so the only inputs are the arguments and the active
    /// document's strings.
    /// </summary>
    public class SpecSender
    {
        /// <summary>
        /// Returns true only when the API reports a spreadsheet id and the sharing and browser
        /// steps finish without throwing. Any exception is caught, logged to the Rhino command line
        /// and turned into false. This includes the ArgumentException for empty input and a parse
        /// failure in panel data.
        /// </summary>
        public static async Task<bool> SpecSendAsync(List<Panel> panels, List<DataTable> subSysDataTable)
        {
            try
            {
                // Each service gets its credential from its own GetUserCredentialAsync call; both
                // use the same token data store and user key, so the second call can reuse the
                // token saved by the first.
                SheetsService sheetsService = await InitializeSheetsServiceAsync();
                DriveService driveService = await InitializeDriveServiceAsync();

                // The whole document is assembled locally and sent in a single create request:
                // both tabs with their values, formats, sizes and merges.
                var spreadsheetBody = await CreateSpreadsheetAsync(panels, subSysDataTable);
                var spreadsheetRequest = sheetsService.Spreadsheets.Create(spreadsheetBody);
                var response = await spreadsheetRequest.ExecuteAsync();

                // Sharing comes before the link is opened; a null id skips both steps and falls
                // through to false.
                if (response.SpreadsheetId != null)
                {
                    await SetPermissionsAsync(driveService, response.SpreadsheetId);
                    await OpenSpreadsheetAsync(response.SpreadsheetUrl);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogError("Ошибка при создании или отправке документа: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Rejects null or empty panel and table lists before anything else runs, so an empty input
        /// never reaches the Sheets API.
        /// </summary>
        private static async Task<Spreadsheet> CreateSpreadsheetAsync(List<Panel> panels, List<DataTable> subSysDataTable)
        {
            if (panels == null || panels.Count == 0 || subSysDataTable == null || subSysDataTable.Count == 0)
            {
                throw new ArgumentException("Input data cannot be null or empty.");
            }

            // Only projectName, stage and petal are used here. projectName.ToUpper() throws on a
            // null value, which ends in SpecSendAsync's catch.
            GetProjectParameters(out var projectName, out var builing, out var stage, out var floor, out var petal);

            // Create current date and time as a string for filename
            string currentDateTime = DateTime.Now.ToString("yyyy'.'MM'.'dd' 'HH':'mm");

            // Create the document title with the botton model name
            string docTitle = $"{currentDateTime} SP SM {projectName.ToUpper()} Этап: {stage} Блок: {petal}";

            // The ids 1 and 2 go into each sheet's properties and into every merge range of the
            // panel tab, because a GridRange must name the sheet it belongs to.
            Sheet panelsSheet = await ConstructPanelsSheetAsync(panels, 1);
            Sheet subSysSheet = await ConstructSubSysSheetAsync(subSysDataTable, 2);

            return new Spreadsheet
            {
                Properties = new SpreadsheetProperties { Title = docTitle },
                Sheets = new List<Sheet> { panelsSheet, subSysSheet }
            };
        }

        /// <summary>
        /// Sets the user credential as the HTTP client initializer, so every request sent through
        /// this service carries that authorization.
        /// </summary>
        private static async Task<SheetsService> InitializeSheetsServiceAsync()
        {
            var credentials = await GetUserCredentialAsync();
            return new SheetsService(new BaseClientService.Initializer { HttpClientInitializer = credentials });
        }

        /// <summary>
        /// Same pattern as the Sheets service; this Drive client is used only to change the file's
        /// sharing.
        /// </summary>
        private static async Task<DriveService> InitializeDriveServiceAsync()
        {
            var credentials = await GetUserCredentialAsync();
            return new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credentials });
        }

        /// <summary>
        /// Reads the client secrets file from a Resources folder inside the plugin's package
        /// directory under the roaming application data folder, keyed by the assembly name and
        /// version, so each installed version looks in its own folder. The OAuth token is kept in a
        /// FileDataStore folder named googletoken.json under the temp path; passing true makes that
        /// path absolute instead of relative to application data. Any failure, such as a missing
        /// secrets file or a declined login, prints a message and returns null instead of throwing.
        /// </summary>
        private static async Task<UserCredential> GetUserCredentialAsync()
        {
            string pluginName = Assembly.GetExecutingAssembly().GetName().Name;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string clientSecretsPath = Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "McNeel", "Rhinoceros", "packages", "8.0", pluginName, version, "Resources"
                ), "client_secrets.json");
            string tokenPath = Path.Combine(Path.GetTempPath(), "googletoken.json");

            // Full spreadsheet access covers creating the document, and Drive access covers adding
            // the sharing permission.
            var scopes = new[]
            {
                SheetsService.Scope.Spreadsheets,
                DriveService.Scope.Drive
            };

            try
            {
                using (var stream = new FileStream(clientSecretsPath, FileMode.Open, FileAccess.Read))
                {
                    // The literal "user" is the key under which the token is stored, so every call
                    // reads and writes the same cached login.
                    var credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                        GoogleClientSecrets.FromStream(stream).Secrets,
                        scopes,
                        "user",
                        CancellationToken.None,
                        new FileDataStore(tokenPath, true));
                    return credential;
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Login failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// UseShellExecute makes the operating system open the URL with its default handler rather
        /// than try to run it as an executable.
        /// </summary>
        private static async Task OpenSpreadsheetAsync(string url)
        {
            // Open the URL in default browser
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Adds a reader permission of type "anyone" to the file, so anyone holding the link can
        /// view the spreadsheet. The request is sent with the synchronous Execute.
        /// </summary>
        private static async Task SetPermissionsAsync (DriveService service, string fileId)
        {
            var permission = new Google.Apis.Drive.v3.Data.Permission
            {
                Role = "reader", // Provide read-only permissions
                Type = "anyone"  // Permissions for anyone
            };

            service.Permissions.Create(permission, fileId).Execute();

        }

        private static void LogError(string message)
        {
            RhinoApp.WriteLine("Error: " + message);
        }

        //спецификация панелей
        private static async Task<Google.Apis.Sheets.v4.Data.Sheet> ConstructPanelsSheetAsync(List<Panel> panels, int sheetId)
        {
            // Get project params from botton model
            GetProjectParameters(out string projectName, out string builing, out string stage, out string floor, out string petal);

            // Firstly we'll set Title
            string sheetTitle = "Panel Specification";
            // The panel tab is one grid: seam, title, seam, an info block staticRows tall, seam,
            // two header rows, then one row per panel. The value 5 feeds CombineRows, the row
            // count, the row heights and the info-block merges, so changing it reshapes the block
            // in all of those places together. The fifteen info pairs split into three column
            // pairs of five rows each.
            int staticRows = 5;

            // Set generalInfo and global formats
            var rowsList = CombineRows(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Project", projectName),
                new KeyValuePair<string, string>("Building", builing),
                new KeyValuePair<string, string>("Stage", stage),
                new KeyValuePair<string, string>("Floor", floor),
                new KeyValuePair<string, string>("Petal Number", petal),
                new KeyValuePair<string, string>("Quantity of parts", ""),
                new KeyValuePair<string, string>("Number of positions", ""),
                new KeyValuePair<string, string>("Total area parts", ""),
                new KeyValuePair<string, string>("Total edges", ""),
                new KeyValuePair<string, string>("Date Export", DateTime.Now.ToString("dd'.'MM'.'yyyy")),
                new KeyValuePair<string, string>("Panel straight", panels.Where(p => p.Type == PanelType.Flat).Count().ToString()),
                new KeyValuePair<string, string>("Panel rounded", panels.Where(p => p.Type == PanelType.UType).Count().ToString()),
                new KeyValuePair<string, string>("Panel corner", panels.Where(p => p.Type == PanelType.Corner).Count().ToString()),
                new KeyValuePair<string, string>("Door doubling", ""),
                new KeyValuePair<string, string>("Glass", "")
            }, staticRows);
            // Gives the widths, in columns, of the first five cells of each info row: key, value,
            // key, value, key. ShiftColumns pads the rows to these widths and LineByLineMerge
            // merges the same spans, so both use this one list. For a row of six cells k0 v0 k1 v1
            // k2 v2, k0 lands in column 0, v0 in 1, k1 spans 2 to 5, v1 spans 6 and 7, k2 spans 8
            // and 9, and v2 sits alone in 10.
            var shiftParts = new List<int> { 1, 1, 4, 2, 2 };
            ShiftColumns(rowsList, shiftParts);

            //Describe table title
            var title = new List<KeyValuePair<string, List<KeyValuePair<string, int>>>>
            {
                new("", new List<KeyValuePair<string, int>>{new KeyValuePair<string, int>("ID", 140)}),
                new("General information", new List<KeyValuePair<string, int>>
                    {
                        new("Description", 250),
                        new("Type", 40),
                        new("Block", 40),
                        new("Column", 40),
                        new("Row", 40),
                        new("Material", 60),
                        new("Quantity Piece", 40)
                    }),
                new("Finished dimension", new List<KeyValuePair<string, int>>
                    {
                        new("Width", 70), new("Height", 70), new("", 40), new("Thickness", 60), new("Square meter", 40)
                    }),
                new("Coating & Edge", new List<KeyValuePair<string, int>>
                    {
                        new("Covering front", 120), new("Edge material", 120), new("Per liniar meter edge", 60)
                    }),
                new("Supplementary info", new List<KeyValuePair<string, int>>
                    {
                        new("Production drawing", 60), new("Assembly plan", 60)
                    }),
                new("Miter plates", new List<KeyValuePair<string, int>>
                    {new("Miter", 40), new("Miter angle left", 40), new("Miter angle right", 40), new("", 40), new("", 40), new("Number of cutter passes", 60)}),
                new("Position claw", new List<KeyValuePair<string, int>>
                    {new("VL", 50), new("VR", 50)})
            };
            // Each of the fifteen names gets three groups, such as AS1, AS2 and AS3, and each
            // group has four columns, X, Y, D and Z. That makes 180 hook columns. The same list
            // goes to AddTableHeadRows to colour these groups and to AddPanelDataRows for the
            // coordinates, so all three must agree.
            var hooksNames = new List<string> { "AS", "AT", "AU", "BS", "BT", "BU", "CS", "CT", "CU", "DS", "DT", "DU", "ES", "ET", "EU" };
            for (int i = 0; i < hooksNames.Count; i++)
            {
                var hook = hooksNames[i];
                for (int j = 1; j <= 3; j++)
                {
                    title.Add(new($"{hook}{j}", new List<KeyValuePair<string, int>>
                    {
                        new("X", 60), new("Y", 60), new("D", 60), new("Z", 60)
                    }));
                }
            }
            // These two groups come after the hooks; AddPanelDataRows appends orientation, hook
            // count, true width and true height in this same order at the end of each row.
            title.Add(new("Other", new List<KeyValuePair<string, int>>
            {
                new("Orientation", 120), new("Hooks Count", 40)
            }));
            title.Add(new("Dimensions in place", new()
            {
                new("True Width", 70), new("True Height", 70)
            }));

            // Flat-out Dictionary to List
            var flatTitle = title.SelectMany(k => k.Value).ToList();
            //Titles
            var columnCount = flatTitle.Count;
            // columnCount above is 210: 26 columns before the hooks (1+7+5+3+2+6+2), 180 hook
            // columns and 4 after them. rowCount adds up to 11 plus the number of panels, which
            // equals the number of RowData entries appended below and the number of entries in
            // rowSizes.
            var rowCount = 0;

            // Seam, title and seam
            rowCount++;
            rowCount++;
            rowCount++;

            // General info rows and seam
            rowCount += staticRows;
            rowCount++;

            // Column titles
            rowCount += 2;

            // And rest data
            rowCount += panels.Count;

            // The append order fixes the row indices: 0 seam, 1 title, 2 seam, 3 to 7 info block,
            // 8 seam, 9 group headers, 10 sub-headers, and from 11 one row per panel. The merge
            // calls below hard-code these positions.
            var rows = new List<RowData>();
            AddSeam(rows);
            AddTitleRow(rows, sheetTitle);
            AddSeam(rows);
            AddGeneralInfoRows(rows, rowsList);
            AddSeam(rows);
            // Writes the group names in one row and the column names in the next; the group cells
            // get widened by the row 9 merge.
            AddTableHeadRows(rows, title, hooksNames);
            AddPanelDataRows(rows, panels, hooksNames);

            // Takes one pixel width per flattened column, in column order, so widths line up with
            // the 210 header columns.
            var columnDimensions = GetDimPropsFromSizes(flatTitle.Select(c => c.Value).ToList());

            // Heights follow the same order as the rows appended above, giving 3 + staticRows + 1
            // + 2 + panels.Count entries, which matches rowCount.
            var rowSizes = new List<int> { 10, 40, 10 }; // <- Title and general info
            rowSizes.AddRange(Enumerable.Repeat(25, staticRows)); // <- Static rows
            rowSizes.Add(20); // <- Seam
            rowSizes.AddRange(new List<int> { 40, 100 }); // <- Column titles
            rowSizes.AddRange(Enumerable.Repeat(25, panels.Count).ToList()); //<- Datarow count
            var rowDimensions = GetDimPropsFromSizes(rowSizes);

            // Gives the column width of each header group, such as 1 for ID, 7 for General
            // information and 4 for each hook group. These are used to merge each group name
            // across its columns in row 9.
            var fieldCounts = title.Select(m => m.Value.Count).ToList();
            var merges = new List<GridRange>();
            // Rows 0, 1 and 2 are each merged across all columns, so the single cell written into
            // each of them spans the full sheet width.
            merges.AddRange(LineByLineMerge(new List<int> { columnCount }, 0, 0, 1, sheetId)); //Merge ID
            merges.AddRange(LineByLineMerge(new List<int> { columnCount }, 0, 1, 1, sheetId));
            merges.AddRange(LineByLineMerge(new List<int> { columnCount }, 0, 2, 1, sheetId));
            // Merges the info block on rows 3 to 7. The two one-column widths are skipped, and
            // then columns 2–6, 6–8 and 8–10 are merged with exclusive ends. Each row gets its own
            // range, which makes fifteen ranges in all.
            merges.AddRange(LineByLineMerge(shiftParts, 0, 3, staticRows, sheetId));
            // Row 8 is the seam under the info block, merged across the full width like the top
            // seams.
            merges.AddRange(LineByLineMerge(new List<int> { columnCount }, 0, 3 + staticRows, 1, sheetId));
            // Merges the group header row; ID is a one-column group, so it is skipped, and merging
            // starts with General information over columns 1 to 7.
            merges.AddRange(LineByLineMerge(fieldCounts, 0, 3 + staticRows + 1, 1, sheetId));

            // The grid size declared here must cover every row and column in the data and merge
            // ranges, because those are sized from the same counts.
            return new Sheet
            {
                Properties = new SheetProperties
                {
                    Title = "Панели",
                    SheetId = sheetId,
                    GridProperties = new GridProperties
                    {
                        ColumnCount = columnCount,
                        RowCount = rowCount
                    },
                    TabColor = new Color { Red = 1f, Green = 0.3f, Blue = 0.4f }
                },
                Data = new List<GridData>
                {
                    new GridData
                    {
                        RowData = rows,
                        ColumnMetadata = columnDimensions,
                        RowMetadata = rowDimensions
                    }
                },
                Merges = merges
            };
        }

        //подсистемы
        private static async Task<Google.Apis.Sheets.v4.Data.Sheet> ConstructSubSysSheetAsync(List<DataTable> subSysDataTables, int sheetId)
        {
            // Builds one header row from the first table's column names. The rows of every table
            // follow in turn, with no separator between tables. Every cell is written as text.
            var rows = new List<RowData>();

            // DataTable colors
            var headerColors = new List<string> { "#F2F2F2", "#434343", "#7693c3", "#b8d3d4", "#39747b", "#9dbe86", "#8a81a3", "#FCF1C7", "#BD7145" };

            // Ширина столбцов
            var columnSizes = new List<int> { 30, 50, 75, 175, 500, 70, 50, 70, 120 };
            // Nine fixed column widths are used. headerColors also has nine entries and is indexed
            // by column position, so a first table with more than nine columns throws and the
            // whole send returns false.
            var headerColumnDimensions = GetDimPropsFromSizes(columnSizes);

            // The column count and the headers come only from the first table. Each later table is
            // written with its own columns, so all tables are expected to share one layout.
            var colCount = subSysDataTables.First().Columns.Count;
            // Counts one header row plus every data row of every table; tables of 4 and 6 rows
            // give 11.
            var rowCount = subSysDataTables.Sum(t => t.Rows.Count) + 1; // Default header + table header

            // Get headers from first DataTable
            var headers = subSysDataTables.First().Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();

            var headerRow = new RowData
            {
                Values = new List<CellData>()
            };

            // One header cell per column of the first table. Its background comes from the colour
            // list at the same position, and its text is black unless the column is ID, which gets
            // white text.
            for (var i = 0; i < headers.Count; i++)
            {
                var backgroundColor = Utils.ConvertColorFromHex(headerColors[i], out _);
                var textColor = new Color { Red = 0, Green = 0, Blue = 0 };
                if (headers[i] == "ID")
                {
                    textColor = new Color { Red = 1, Green = 1, Blue = 1 };
                }

                var cellContent = string.Empty;
                // Maps known column names to display labels. Any name not listed leaves the header
                // cell empty. Units and PackUnits get the same label.
                switch (headers[i])
                {
                    case "No":
                        cellContent = "No";
                        break;
                    case "ID":
                        cellContent = "ID";
                        break;
                    case "Article":
                        cellContent = "Артикул";
                        break;
                    case "Name":
                        cellContent = "Название";
                        break;
                    case "FullName":
                        cellContent = "Полное название";
                        break;
                    case "Value":
                        cellContent = "Кол-во";
                        break;
                    case "Units":
                        cellContent = "Ед. изм.";
                        break;
                    case "PackValue":
                        cellContent = "Кол-во упаковок";
                        break;
                    case "PackUnits":
                        cellContent = "Ед. изм.";
                        break;
                }

                var headerCell = new CellData
                {
                    UserEnteredValue = new ExtendedValue { StringValue = cellContent },
                    UserEnteredFormat = new CellFormat
                    {
                        NumberFormat = new NumberFormat
                        {
                            Type = "TEXT"
                        },
                        HorizontalAlignment = "CENTER",
                        VerticalAlignment = "MIDDLE",
                        WrapStrategy = "LEGACY_WRAP",
                        TextFormat = new TextFormat
                        {
                            ForegroundColorStyle = new ColorStyle { RgbColor = textColor }
                        },
                        BackgroundColorStyle = new ColorStyle { RgbColor = backgroundColor }
                    }
                };
                headerRow.Values.Add(headerCell);
            }

            rows.Add(headerRow);

            // Emulate "Table" structure through formatting
            foreach (DataTable dt in subSysDataTables)
            {
                // Add data rows and apply bg color to oddrows
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    // Striping uses the row index within the current table, so each table starts
                    // again with a white row. For example, rows 0 and 2 are white and row 1 is
                    // light grey, whatever row the previous table ended on.
                    var oddBGcolor = new Color { Red = 1, Green = 1, Blue = 1 };

                    if (i % 2 != 0)
                    {
                        oddBGcolor = new Color { Red = 0.95f, Green = 0.95f, Blue = 0.95f };
                    }

                    var dataRow = dt.Rows[i];

                    var dataGridRow = new RowData();
                    dataGridRow.Values = new List<CellData>();

                    // Rows
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Name and FullName hold long text and are left-aligned; every other
                        // column is centred.
                        string align = "CENTER";
                        if (dc.ColumnName == "Name" || dc.ColumnName == "FullName")
                            align = "LEFT";

                        // Every value is stored as a string with a TEXT number format, so the
                        // sheet does not treat table numbers as numbers. A DBNull value becomes an
                        // empty string.
                        var stringValue = dataRow[dc].ToString();

                        var cell = new CellData
                        {
                            UserEnteredValue = new ExtendedValue { StringValue = stringValue },
                            UserEnteredFormat = new CellFormat
                            {
                                NumberFormat = new NumberFormat
                                {
                                    Type = "TEXT"
                                },
                                HorizontalAlignment = align,
                                VerticalAlignment = "MIDDLE",
                                WrapStrategy = "LEGACY_WRAP",
                                BackgroundColorStyle = new ColorStyle { RgbColor = oddBGcolor }
                            }
                        };
                        dataGridRow.Values.Add(cell);
                    }
                    rows.Add(dataGridRow);
                }
            }

            // Row heights
            var rowHeightList = new List<int> { 75 };
            // One height of 25 pixels, as on the panel sheet, is given per data row after the
            // 75-pixel header, which keeps the metadata count equal to rowCount.
            rowHeightList.AddRange(Enumerable.Repeat(25, rowCount - 1).ToList());
            // The first height of 75 is for the header row; the list length equals rowCount, so
            // every data row has a height entry.
            var hRowDimensions = GetDimPropsFromSizes(rowHeightList);

            // Unlike the panel tab, this sheet has no merges, and its grid is sized from the first
            // table's column count.
            return new Sheet
            {
                Properties = new SheetProperties
                {
                    Title = "Подсистема",
                    SheetId = sheetId,
                    GridProperties = new GridProperties
                    {
                        ColumnCount = colCount,
                        RowCount = rowCount
                    },
                    TabColor = new Color { Red = 0.3f, Green = 0.3f, Blue = 0.3f }
                },
                Data = new List<GridData>
                {
                    new GridData
                    {
                        RowData = rows,
                        ColumnMetadata = headerColumnDimensions,
                        RowMetadata = hRowDimensions
                    }
                }
            };
        }

        /// <summary>
        /// Turns each pixel size into a DimensionProperties in list order, starting at index 0.
        /// Both column widths and row heights use it.
        /// </summary>
        private static List<DimensionProperties> GetDimPropsFromSizes(List<int> columnSizes)
        {
            return columnSizes.Select(s => new DimensionProperties { PixelSize = s }).ToList();
        }

        /// <summary>
        /// Walks a column cursor from startIndex through the field widths and emits merge ranges
        /// with exclusive end indices. For widths 1, 1, 4, 2, 2 from column 0, the cursor moves
        /// 0→1→2, then emits 2–6, 6–8 and 8–10.
        /// </summary>
        private static List<GridRange> LineByLineMerge(List<int> FieldCounts, int startIndex, int yStartIndex, int yLength, int SheetID)
        {
            var merges = new List<GridRange>();
            var xEndOffsetPos = startIndex;
            for (int i = 0; i < FieldCounts.Count; i++)
            {
                var fieldCount = FieldCounts[i];
                var xEndPos = xEndOffsetPos + fieldCount;

                // A width of one or less needs no merge; the cursor still advances, so later
                // fields keep their positions.
                if (xEndPos - xEndOffsetPos <= 1)
                {
                    xEndOffsetPos = xEndPos;
                    continue;
                }

                // Emits one single-row range per row instead of one tall range, so each row of a
                // block keeps its own merged cell.
                for (int yPos = 0; yPos < yLength; yPos++)
                {
                    var gridRange = new GridRange
                    {
                        StartColumnIndex = xEndOffsetPos,
                        EndColumnIndex = xEndPos,
                        StartRowIndex = yStartIndex + yPos,
                        EndRowIndex = yStartIndex + yPos + 1,
                        SheetId = SheetID
                    };
                    merges.Add(gridRange);
                }

                xEndOffsetPos = xEndPos;
            }

            return merges;
        }

        /// <summary>
        /// Emits one row per panel, with values in the same order as the flattened header columns.
        /// Each value is paired with a tag that chooses its cell type: text, decimal or integer.
        /// Every cell is centred and gets the row's stripe colour.
        /// </summary>
        public static void AddPanelDataRows(List<RowData> rows, List<Panel> panels, List<string> hooksNames)
        {
            for (var i = 0; i < panels.Count; i++)
            {
                var rowColor = new Color { Red = 1, Green = 1, Blue = 1 };
                // Odd-indexed panels get light grey and even ones white, so the first data row is
                // always white.
                if (i % 2 != 0)
                {
                    rowColor = new Color { Red = 0.95f, Green = 0.95f, Blue = 0.95f };
                }

                var dataRow = new RowData();
                dataRow.Values = new List<CellData>();

                var panel = panels[i];

                var description = GetDescription(panel);

                var id = panel.ID;
                var name = description;
                // Takes the fourth dash-separated part of the ID. An ID with fewer than four parts
                // throws IndexOutOfRangeException.
                var type = panel.ID.Split('-')[3];
                var petalNum = panel.Petal.ToString();

                // Position is zero-based in the model but shown one-based, so column 0 prints as
                // 1.
                var column = (panel.Position.Column + 1).ToString();
                var row = (panel.Position.Row + 1).ToString();

                var material = panel.Material;
                var quantity = 1;
                var hooks = panel.Hooks.Count;

                var vLength = panel.Length.ToString("0.0");
                var vHeight = panel.Height.ToString("0.0");

                // When TurnToFabrication is set, the first finished-dimension column takes Height
                // and the second takes Length; otherwise Length comes first. The in-place Length
                // and Height written at the end of the row are never swapped.
                var fHeight = panel.TurnToFabrication ? panel.Height.ToString("0.0") : panel.Length.ToString("0.0");
                var fWidth = panel.TurnToFabrication ? panel.Length.ToString("0.0") : panel.Height.ToString("0.0");

                var thickness = panel.Thickness.ToString("0.0");
                var square = panel.CalculateSquare().ToString("0.0");

                // Keeps only the text after the last '/', trimmed. A name without a slash is kept
                // whole.
                var matFace = panel.Material.Face.Split('/').Last().Trim();
                var matEdge = panel.Material.Edge.Split('/').Last().Trim();

                // Twice the sum of Length and Height, divided by 1000, rounded up to hundredths,
                // then formatted to one decimal. For 2800 and 1261: 4.061 × 2 = 8.122, ×100 =
                // 812.2, ceiling 813, /100 = 8.13, shown as "8.1".
                var lineMeter = ((Math.Ceiling(((panel.Length + panel.Height) / 1e3) * 2 * 1e2)) / 1e2).ToString("0.0");
                
                var productionDrawing = "";
                var assemblyPlan = "";

                // VL and VR fill the two Position claw columns.
                var marginLeft = panel.VL.ToString("0.0");
                var marginRight = panel.VR.ToString("0.0");
                // Flattens the coordinate strings returned for the hooks, in the order returned,
                // and tags each one as a decimal. The values after them stay under their headers
                // only when this yields 180 entries.
                var hookNums = new List<KeyValuePair<string, string>>(Utils.GetHooksCoordinates(panel.Hooks, hooksNames)
                    .SelectMany(x => x.Value.Select(v => new KeyValuePair<string, string>(v, "numDouble"))));

                var panelPosition = panel.TurnToFabrication ? "вертикально" : "горизонтально";

                var genInfo = new List<KeyValuePair<string, string>>();
                // The 26 entries map one to one onto the first seven header groups: 8 for ID and
                // General information, 5 for the finished dimensions, 3 for coating and edge, 2
                // for supplementary info, 6 for the miter columns ending in the fixed "2" for
                // cutter passes, and 2 for the claw margins.
                genInfo.AddRange(new List<KeyValuePair<string, string>>
                {
                    new(id, "text"),
                    new(name, "text"),
                    new(type, "text"),
                    new(petalNum, "numInt"),
                    new(column, "numInt"),
                    new(row, "numInt"),
                    new(material.Name, "text"),
                    new(quantity.ToString(), "numInt"),
                    new(fHeight, "numDouble"),
                    new(fWidth, "numDouble"),
                    new(string.Empty, "text"),
                    new(thickness, "numDouble"),
                    new(square, "numDouble"),
                    new(matFace, "text"),
                    new(matEdge, "text"),
                    new(lineMeter, "numDouble"),
                    new(productionDrawing, "text"),
                    new (assemblyPlan, "text"),
                    new(string.Empty, "text"),
                    new(string.Empty, "text"),
                    new(string.Empty, "text"),
                    new(string.Empty, "text"),
                    new(string.Empty, "text"),
                    new("2", "numInt"),
                    new(marginLeft, "numDouble"),
                    new(marginRight, "numDouble")
                });
                // Hook coordinates, then orientation and hook count for the Other group, then the
                // unswapped dimensions for Dimensions in place.
                genInfo.AddRange(hookNums);
                genInfo.Add(new(panelPosition, "text"));
                genInfo.Add(new(hooks.ToString(), "numInt"));
                genInfo.Add(new(vLength, "numDouble"));
                genInfo.Add(new(vHeight, "numDouble"));

                foreach (var info in genInfo)
                {
                    var cellData = new CellData
                    {
                        UserEnteredFormat = new CellFormat
                        {
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "MIDDLE",
                            BackgroundColorStyle = new ColorStyle { RgbColor = rowColor }
                        }
                    };

                    // An empty value leaves the cell without content but keeps its alignment and
                    // stripe, so blank columns stay styled.
                    if (info.Key != string.Empty)
                    {
                        switch (info.Value)
                        {
                            case "text":
                                cellData.UserEnteredValue = new ExtendedValue { StringValue = info.Key };
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat { Type = "TEXT" };
                                break;
                            case "numDouble":
                                // Both ToString("0.0") above and double.Parse use the current
                                // culture, so the strings round-trip. A non-numeric string throws
                                // FormatException, which ends the send as false.
                                var numDouble = double.Parse(info.Key);
                                cellData.UserEnteredValue = new ExtendedValue { NumberValue = numDouble };
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat { Type = "NUMBER", Pattern = "0.0" };
                                break;
                            case "numInt":
                                var numInt = int.Parse(info.Key);
                                cellData.UserEnteredValue = new ExtendedValue { NumberValue = numInt };
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat { Type = "NUMBER", Pattern = "#" };
                                break;
                        }
                    }
                    dataRow.Values.Add(cellData);
                }
                rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Builds the description from the type code in the ID, the material name and the one-based
        /// row. length is the same value that goes into the first finished-dimension column. A
        /// straight panel whose value is exactly 1261 gets an extra size suffix. Type "e" and
        /// unknown codes return an empty string, so the Description cell is left blank.
        /// </summary>
        private static string GetDescription(Panel panel)
        {
            string type = panel.ID.Split('-')[3];
            var length = panel.TurnToFabrication ? panel.Length : panel.Height;
            var row = (panel.Position.Row + 1).ToString();
            var matName = panel.Material.Name;
            var description = string.Empty;
            switch (type)
            {
                case "s":
                    if (length == 1261) description = "od-h-wall cladding straight " + matName + "_2800-1261_row" + row;
                    else description = "od-h-wall cladding straight " + matName + "_row" + row;
                    break;
                case "c":
                    description = "od-h-outside corner 90-" + matName + "_row" + row;
                    break;
                case "u":
                    description = "od-h-outside corner 180-" + matName + "_row" + row;
                    break;
                case "d":
                    description = "od-h-door_row" + row;
                    break;
                case "e":
                    break;
            }
            return description;
        }

        // Create the table header
        public static void AddTableHeadRows(List<RowData> rows, List<KeyValuePair<string, List<KeyValuePair<string, int>>>> title, List<string> hooksNames)
        {
            // The colours apply by group index to ID, General information, Finished dimension,
            // Coating & Edge, Supplementary info, Miter plates and Position claw. The eighth entry
            // falls on AS1 and is replaced by the hook rule. Groups past the list keep the
            // fallback colour.
            var argbColors = new List<string>
            {
                "#434343", "#F2F2F2", "#a9c2e1", "#7693c3", "#b8d3d4", "#39747b", "#9dbe86", "#8a81a3"
            };

            var headerRow = new RowData
            {
                Values = new List<CellData>()
            };

            var subHeaderRow = new RowData
            {
                Values = new List<CellData>()
            };

            // A white one-pixel border goes on every header, stub and sub-header cell, separating
            // cells that share a background.
            var border = new Border
            {
                Width = 1,
                Style = "SOLID",
                Color = new Color { Red = 1, Green = 1, Blue = 1 }
            };

            var padding = new Padding
            {
                Left = 5,
                Top = 5,
                Right = 5,
                Bottom = 5
            };

            // Create header
            for (var i = 0; i < title.Count; i++)
            {
                var key = title[i].Key;
                var value = title[i].Value;
                // The fallback colour for groups past the list, such as Other and Dimensions in
                // place.
                var backgroundColor = Utils.ConvertColorFromHex("#e1e1e1", out var alpha);

                if (i < argbColors.Count)
                {
                    backgroundColor = Utils.ConvertColorFromHex(argbColors[i], out alpha);
                }

                // A group is a hook group when its name starts with a hook name, such as AS2. The
                // trailing digit picks one of three greys, and alpha is set to 0 so the text turns
                // white.
                if (hooksNames.Any(h => title[i].Key.StartsWith(h)))
                {
                    switch (title[i].Key.Last())
                    {
                        case '1':
                            backgroundColor = new Color { Red = 0.2f, Green = 0.2f, Blue = 0.2f };
                            alpha = 0;
                            break;

                        case '2':
                            backgroundColor = new Color { Red = 0.3f, Green = 0.3f, Blue = 0.3f };
                            alpha = 0;
                            break;

                        case '3':
                            backgroundColor = new Color { Red = 0.4f, Green = 0.4f, Blue = 0.4f };
                            alpha = 0;
                            break;
                    }
                }

                var textColor = new Color { Red = 0, Green = 0, Blue = 0 };
                // The text is white when the alpha returned with the colour is below 0.33. The
                // background alpha is then forced to 0.5, which comes after this choice and so
                // does not change the text colour.
                if (alpha < 0.33)
                {
                    textColor = new Color { Red = 1, Green = 1, Blue = 1 };
                }
                backgroundColor.Alpha = 0.5f;

                var headerCell = new CellData
                {
                    UserEnteredValue = new ExtendedValue { StringValue = key },
                    UserEnteredFormat = new CellFormat
                    {
                        Borders = new Borders
                        {
                            Left = border, Top = border, Right = border, Bottom = border
                        },
                        HorizontalAlignment = "CENTER",
                        VerticalAlignment = "MIDDLE",
                        WrapStrategy = "WRAP",
                        TextFormat = new TextFormat
                        {
                            Bold = true,
                            FontSize = 10,
                            ForegroundColor = textColor
                        },
                        BackgroundColorStyle = new ColorStyle { RgbColor = backgroundColor },
                        Padding = padding
                    }
                };
                headerRow.Values.Add(headerCell);

                // Adds one blank stub per extra column in the group so the header row has one cell
                // per column; the row 9 merge then joins the group cell with its stubs. A
                // one-column group gets no stubs.
                for (var j = 0; j < title[i].Value.Count - 1; j++)
                {
                    var stubCell = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { },
                        UserEnteredFormat = new CellFormat
                        {
                            Borders = new Borders
                            {
                                Left = border, Top = border, Right = border, Bottom = border
                            },
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "MIDDLE",
                            WrapStrategy = "WRAP",
                            BackgroundColorStyle = new ColorStyle { RgbColor = backgroundColor },
                            Padding = padding
                        }
                    };
                    headerRow.Values.Add(stubCell);
                }

                foreach (var sub in value)
                {
                    var rotation = 0;
                    var coordinateKeys = new List<string> {"X", "Y", "D", "Z"};
                    // X, Y, D and Z columns get their own greys and black text. These assignments
                    // carry over to later sub-headers in the same group, and the next group resets
                    // them.
                    if (coordinateKeys.Contains(sub.Key))
                    {
                        switch (sub.Key)
                        {
                            case "X":
                                backgroundColor = new Color { Red = 0.85f, Green = 0.85f, Blue = 0.85f };
                                break;
                            case "Y":
                                backgroundColor = new Color { Red = 0.8f, Green = 0.8f, Blue = 0.8f };
                                break;
                            case "D":
                                backgroundColor = new Color { Red = 0.75f, Green = 0.75f, Blue = 0.75f };
                                break;
                            case "Z":
                                backgroundColor = new Color { Red = 0.7f, Green = 0.7f, Blue = 0.7f };
                                break;
                        }
                        textColor = new Color { Red = 0, Green = 0, Blue = 0 };
                    }
                    // Labels longer than two characters are rotated 90 degrees to fit narrow
                    // columns: "Width" turns, while "ID", "VL" and "X" stay level.
                    if (sub.Key.Length > 2)
                    {
                        rotation = 90;
                    }
                    var subHeaderCell = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = sub.Key },
                        UserEnteredFormat = new CellFormat
                        {
                            Borders = new Borders
                            {
                                Left = border, Top = border, Right = border, Bottom = border
                            },
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "BOTTOM",
                            WrapStrategy = "WRAP",
                            TextFormat = new TextFormat
                            {
                                Bold = false,
                                FontSize = 10,
                                ForegroundColor = textColor
                            },
                            TextRotation = new TextRotation { Angle = rotation },
                            BackgroundColorStyle = new ColorStyle { RgbColor = backgroundColor },
                            Padding = padding
                        }
                    };
                    subHeaderRow.Values.Add(subHeaderCell);
                }
            }

            // Group row first, then sub-header row, matching row indices 9 and 10 used by the
            // merges and heights.
            rows.Add(headerRow);
            rows.Add(subHeaderRow);
        }

        /// <summary>
        /// A single empty cell; the full-width merge and the seam height from rowSizes give it its
        /// visual spacing.
        /// </summary>
        private static void AddSeam (List<RowData> rows)
        {
            var seamRow = new RowData
            {
                Values = new List<CellData>
                {
                    new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = "" },
                    }
                }
            };
            rows.Add(seamRow);
        }

        /// <summary>
        /// One cell holding the title, which the full-width merge on row 1 lets span the sheet.
        /// </summary>
        private static void AddTitleRow(List<RowData> rows, string title)
        {
            var titleRow = new RowData
            {
                Values = new List<CellData>
                {
                    new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = title },
                        UserEnteredFormat = new CellFormat
                        {
                            HorizontalAlignment = "LEFT",
                            VerticalAlignment = "MIDDLE",
                            TextFormat = new TextFormat { FontSize = 18, Bold = true },
                            Padding = new Padding{Left = 30}
                        },
                    }
                }
            };
            rows.Add(titleRow);
        }

        // Create the general info
        public static void AddGeneralInfoRows(List<RowData> rows, List<List<GICell>> rowsList)
        {
            // Every cell in the block gets this thin border, including the blank padding cells
            // that ShiftColumns inserts, so each merged span shows as one framed box.
            var hexColor = Utils.ConvertColorFromHex("#000000", out var alpha);

            var border = new Border
            {
                Width = 1,
                Style = "SOLID",
                Color = hexColor
            };

            // One sheet row per inner list. Each cell's text, horizontal alignment and boldness
            // come from its GICell.
            foreach (var list in rowsList)
            {
                var dataRow = new RowData();
                dataRow.Values = new List<CellData>();

                foreach (var infoCell in list)
                {
                    var cellData = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = infoCell.Name },
                        UserEnteredFormat = new CellFormat
                        {
                            HorizontalAlignment = infoCell.HAlignment,
                            VerticalAlignment = "MIDDLE",
                            WrapStrategy = "WRAP",
                            TextFormat = new TextFormat
                            {
                                FontSize = 10,
                                Bold = infoCell.TextBold
                            },
                            Borders = new Borders
                            {
                                Left = border, Top = border, Right = border, Bottom = border
                            }
                        }
                    };
                    dataRow.Values.Add(cellData);
                }
                rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Pads each info row by inserting shiftParts[i] − 1 blank cells right after cell i, so
        /// cell i together with its blanks fills shiftParts[i] columns. Widths of 1 insert nothing.
        /// </summary>
        private static void ShiftColumns (List<List<GICell>> rowsList, List<int> shiftParts)
        {
            for (var j = 0; j < rowsList.Count; j++)
            {
                // Goes from the last index to the first, because inserting after cell i moves only
                // later cells; the cells at lower indices stay where the next steps expect them.
                // With widths 1, 1, 4, 2, 2, a six-cell row grows to eleven cells.
                for (var i = shiftParts.Count - 1; i >= 0; i--)
                {
                    var shiftIndex = shiftParts[i];
                    for (var k = 1; k < shiftIndex; k++)
                    {
                        rowsList[j].Insert(i + 1, new GICell("", "CENTER"));
                    }
                }
            }
        }

        // for dictionaries
        private static List<List<GICell>> CombineRows (List<KeyValuePair<string, string>> generalInfo, int rowsCount)
        {
            // Splits the pairs into chunks of rowsCount consecutive entries and lays each chunk
            // out as one key/value column pair. With 15 pairs and 5 rows there are 3 chunks, and
            // row j holds the pairs at j, 5 + j and 10 + j, each as a right-aligned key and a
            // centred value passed true. Every chunk needs at least rowsCount pairs: with 14 pairs
            // the last chunk has four, and chunk[4] throws.
            var rowsList = new List<List<GICell>>();
            var chunks = generalInfo.Select((i, index) => new {i, index})
                .GroupBy(group => group.index / rowsCount, element => element.i)
                .Select(grp => grp.ToList()).ToList();
            for (var j = 0; j < rowsCount; j++)
            {
                var list = new List<GICell>();
                foreach (var chunk in chunks)
                {
                    list.Add(new GICell(chunk[j].Key, "RIGHT"));
                    list.Add(new GICell(chunk[j].Value, "CENTER", true));
                }
                rowsList.Add(list);
            }
            return rowsList;
        }

        /// <summary>
        /// Reads five document user strings from the ProjectInfo section of the active Rhino
        /// document, so a document must be open. It is called twice per send, once for the title
        /// and once for the panel tab.
        /// </summary>
        private static void GetProjectParameters(out string projectName, out string builing, out string stage, out string floor, out string petal)
        {
            var docStrings = RhinoDoc.ActiveDoc.Strings;
            projectName = docStrings.GetValue("ProjectInfo", "ProjectName");
            builing = docStrings.GetValue("ProjectInfo", "Building");
            stage = docStrings.GetValue("ProjectInfo", "Stage");
            floor = docStrings.GetValue("ProjectInfo", "Floor");
            petal = docStrings.GetValue("ProjectInfo", "Petal");
        }
    }
}
