/*
 * Builds a two-sheet Google spreadsheet from a list of panels and a list of subsystem tables, then
 * publishes it. SpecSendAsync authorizes with the Google API using a client secret from the
 * plug-in's Rhino package Resources folder. It asks ConstructPanelsSheet and ConstructSubSysSheet
 * for complete Sheet objects and sends both in one create request. The panel sheet is assembled
 * top to bottom by helpers that each append RowData to a shared list, so the order of those Add
 * calls fixes the row indices that the row heights and merge ranges hard-code. Project metadata
 * comes from the active Rhino document's string table, and after creation the file is shared
 * through Drive as readable by anyone.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Diagnostics;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Rhino;
using System.Reflection;
using EvroNo.Sheets;
using EvroNo.Kernel.Panels;
using Google.Apis.Requests;
using EvroNo.Kernel.OpenDoors;

namespace EvroNo.Grasshopper
{
    // Класс, формирующий спецификации в Google Docs
    public class SpecSender
    {
        // Метод для формирования всех таблиц
        public static async Task SpecSendAsync
            (
                List<Panel> panels, // Список панелей
                List<DataTable> subSysDataTable // Список таблиц подсистемы
            )
        {
            // Чтение из файлового пути clientToken для авторизации в Google API
            Assembly thisAssem = typeof(SpecSender).Assembly;
            // The assembly name and version choose the versioned package folder, so the secrets
            // file must sit in a Resources folder whose name matches the exact installed version
            // string.
            AssemblyName thisAssemName = thisAssem.GetName();
            string assemblyName = thisAssemName.Name;
            Version ver = thisAssemName.Version;
            // Resolves to the Rhino 7 package path under the roaming application data folder:
            // McNeel, Rhinoceros, packages, 7.0, then the assembly name, the version and
            // Resources.
            string resourcesfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "packages", "7.0", assemblyName, ver.ToString(), "Resources");
            string secretFile = Path.Combine(resourcesfolder, "client_secrets.json");
            // The OAuth token cache is kept in the temp folder. FileDataStore is created with
            // fullPath set to true, so credPath is used as the store location exactly as given
            // rather than under application data.
            string credPath = Path.Combine(Path.GetTempPath(), "googletoken.json");

            // Two scopes are requested: Sheets for creating the spreadsheet and Drive for the
            // permission call at the end. Dropping either one makes the matching request fail for
            // lack of authorization.
            string[] scopes = { "https://www.googleapis.com/auth/spreadsheets", "https://www.googleapis.com/auth/drive"};

            // Авторизация в Google API
            UserCredential googleCredential;
            using (var stream =
                new FileStream(secretFile, FileMode.Open, FileAccess.Read))
            {
                // AuthorizeAsync reuses a token cached under the key "user" in the data store, and
                // otherwise runs the interactive consent flow. The await sits inside the using
                // block, so the secrets stream stays open until authorization completes.
                googleCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    GoogleClientSecrets.FromStream(stream).Secrets,
                    scopes,
                    "user",
                    System.Threading.CancellationToken.None,
                    new FileDataStore(credPath, true));
            }

            // Создание Google Sheets сервиса
            SheetsService sheetsService = new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = googleCredential
            });

            // Sheet IDs are set explicitly because the merge ranges built for the panel sheet
            // carry a SheetId. These must match the sheet they belong to within the same create
            // request.
            int firstSheetID = 1; // ID первого листа
            int secondSheetID = 2; // ID второго листа

            // Both sheets are built fully in memory, including cell data, column widths, row
            // heights and merges, so the whole spreadsheet is created by a single request.
            Sheet panelsSheet = ConstructPanelsSheet(panels, firstSheetID);
            Sheet subSysSheet = ConstructSubSysSheet(subSysDataTable, secondSheetID);

            // Only projectName, stage and petal are used in the title. projectName must not be
            // null here, since ToUpper is called on it.
            GetProjectParameters(out string projectName, out string builing, out string stage, out string floor, out string petal);

            // Дата формировани спецификации
            string dataTime = DateTime.Now.ToString("yyyy'.'MM'.'dd' 'HH':'mm");

            // Название документа
            string docTitle = dataTime + " " + "SP" + " " + "SM" + " " + projectName.ToUpper() + " Этап: " + stage + " Блок: " + petal;

            // Создание документа
            Spreadsheet requestBody = new Spreadsheet()
            {
                Properties = new SpreadsheetProperties()
                {
                    Title = docTitle
                },
                Sheets = new List<Sheet>() {  panelsSheet, subSysSheet }
            };

            // Выполнение запроса
            SpreadsheetsResource.CreateRequest request = sheetsService.Spreadsheets.Create(requestBody);
            // This message is printed before the request is executed, so it reports that the
            // payload is ready, not that the upload succeeded.
            RhinoApp.WriteLine("Спецификации сформированы для отправки в Google Docs.");

            // Exceptions from the API call propagate out of this method; nothing here catches
            // them.
            var response = await request.ExecuteAsync();

            // A null SpreadsheetId is the only failure case checked, and the link is opened only
            // when an ID came back.
            if (response.SpreadsheetId != null)
            {
                RhinoApp.WriteLine($"Документ успешно размещён в Google Docs с названием: \"{docTitle}\"");
                string url = response.SpreadsheetUrl;
                // Process.Start receives the spreadsheet URL itself rather than an executable
                // path, so opening it relies on the shell handling a link.
                Process.Start(url);
            }
            else
            {
                RhinoApp.WriteLine("Ошибка экспорта спецификаций!");
            }

            // The Drive client reuses the same user credential. The Drive scope requested above is
            // what allows the permission call below.
            DriveService driveService = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = googleCredential
            });

            // A permission of role reader and type anyone grants read access to anyone, rather
            // than to named accounts.
            Google.Apis.Drive.v3.Data.Permission permission = new Google.Apis.Drive.v3.Data.Permission();
            permission.Role = "reader";
            permission.Type = "anyone";
            // Runs synchronously after creation and uses the returned SpreadsheetId as the Drive
            // file ID, since a Sheets spreadsheet is a Drive file.
            driveService.Permissions.Create(permission, response.SpreadsheetId).Execute();
        }

        // Метод для формирования таблицы панелей
        private static Sheet ConstructPanelsSheet(List<Panel> panels, int sheetId)
        {
            // Заголовок страницы
            GetProjectParameters(out string projectName, out string builing, out string stage, out string floor, out string petal);
            // These summary values stay empty strings, so their value cells in the info block are
            // written blank.
            string quantityParts = "";
            string quantityPositions = "";
            string totalAreaParts = "";
            string totalEdges = "";
            string title = "Panel Specification";

            // Кол-во столбцов и строк
            int colCount = 5;

            // Ячейки для шапки общей информации (информацию мы будем сливать с пустыми ячейками при необходимости)
            List<KeyValuePair<string, string>> generalInfo = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Project", projectName),
                new KeyValuePair<string, string>("Building", builing),
                new KeyValuePair<string, string>("Stage", stage),
                new KeyValuePair<string, string>("Floor", floor),
                new KeyValuePair<string, string>("Petal Number", petal),
                new KeyValuePair<string, string>("Quantity of parts", quantityParts),
                new KeyValuePair<string, string>("Number of positions", quantityPositions),
                new KeyValuePair<string, string>("Total area parts", totalAreaParts),
                new KeyValuePair<string, string>("Total edges", totalEdges),
                new KeyValuePair<string, string>("Date Export", DateTime.Now.ToString("dd'.'MM'.'yyyy") ),
                new KeyValuePair<string, string>("Panel straight", panels.Where(p => p.Type == PanelType.Flat).Count().ToString() ),
                new KeyValuePair<string, string>("Panel rounded", panels.Where(p => p.Type == PanelType.UType).Count().ToString() ),
                new KeyValuePair<string, string>("Panel corner", panels.Where(p => p.Type == PanelType.Corner).Count().ToString() ),
                new KeyValuePair<string, string>("Door doubling", ""),
                new KeyValuePair<string, string>("Glass",""),
            };

            // Разбиение ячеек общей информации по строкам
            List<List<GICell>> rowsList = CombineRows(generalInfo, colCount);

            // Шаблон индексов для создания пустых ячеек
            List<int> shiftParts = new List<int>() { 1, 1 , 4, 2, 2 };
            // Widens each key and value cell to a fixed column span so long labels keep their own
            // room. The spans must stay in step with the LineByLineMerge call below that reuses
            // shiftParts for rows 3 to 7.
            ShiftColumns(rowsList, shiftParts);

            // Each entry is a group caption with its columns given as label and pixel width. The
            // flattened order is the order every panel row must fill: ID, 7 general, 5 finished
            // dimension, 3 coating, 2 supplementary, 6 miter and 2 claw columns, then the hook
            // groups, Other and Dimensions in place.
            List<KeyValuePair<string, List<KeyValuePair<string, int>>>> tableHeads = new List<KeyValuePair<string, List<KeyValuePair<string, int>>>>()
            {
                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "", new List<KeyValuePair<string, int>>(){new KeyValuePair<string, int>( "ID", 140)} ),
                
                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "General information", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("Description", 250), new KeyValuePair<string, int>("Type", 40), new KeyValuePair<string, int>("Block", 40), new KeyValuePair<string, int>("Column", 40),  new KeyValuePair<string, int>("Row", 40),  new KeyValuePair<string, int>("Material", 60),  new KeyValuePair<string, int>("Quantity Piece", 40) } ),

                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "Finished dimension", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("Width", 70), new KeyValuePair<string, int>("Height", 70), new KeyValuePair<string, int>("", 40), new KeyValuePair<string, int>("Thickness", 60), new KeyValuePair<string, int>("Square meter", 40) } ),
                
                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "Coating & Edge", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("Covering front", 120), new KeyValuePair<string, int>("Edge material", 120), new KeyValuePair<string, int>("Per liniar meter edge", 60) } ),

                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "Supplementary info", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("Production drawing", 60), new KeyValuePair<string, int>("Assembly plan", 60) } ),

                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "Miter plates", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("Miter", 40), new KeyValuePair<string, int>("Miter angle left", 40), new KeyValuePair<string, int>("Miter angle right", 40), new KeyValuePair<string, int>("", 40), new KeyValuePair<string, int>("", 40), new KeyValuePair<string, int>("Number of cutter passes", 60) } ),

                new KeyValuePair<string, List<KeyValuePair<string, int>>>( "Position claw", new List<KeyValuePair<string, int>>()
                { new KeyValuePair<string, int>("VL", 50), new KeyValuePair<string, int>("VR", 50) } ),
            };

            // Each of the 15 hook names gets three groups, suffixed 1 to 3, of four columns X, Y,
            // D and Z, which gives 45 groups and 180 columns. The same list is passed to the
            // header and row builders, which use it for colouring and coordinate lookup.
            List<string> hooksNames = new List<string>() { "AS", "AT", "AU", "BS", "BT", "BU", "CS", "CT" , "CU", "DS", "DT", "DU", "ES", "ET", "EU" };
            for (int i = 0; i < hooksNames.Count; i++)
            {
                string name = hooksNames[i];
                for (int j = 1; j <= 3; j++)
                {
                    // The group caption is the hook name plus the suffix. AddTableHeadRows later
                    // reads the last character of this caption to pick the group's grey.
                    tableHeads.Add(new KeyValuePair<string, List<KeyValuePair<string, int>>>(name + j.ToString(), new List<KeyValuePair<string, int>>()
                    {
                        new KeyValuePair<string, int>( "X", 60),
                        new KeyValuePair<string, int>( "Y", 60),
                        new KeyValuePair<string, int>( "D", 60),
                        new KeyValuePair<string, int>( "Z", 60)
                    }));
                }
            }

            // Другое
            tableHeads.Add(new KeyValuePair<string, List<KeyValuePair<string, int>>>("Other", new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Orientation", 120),
                new KeyValuePair<string, int>("Hooks Count", 40),
            }));

            // Размер в проекте
            tableHeads.Add(new KeyValuePair<string, List<KeyValuePair<string, int>>>("Dimensions in place", new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("True Width", 70),
                new KeyValuePair<string, int>("True Height", 70),
            }));

            // Flattens all groups into one list of leaf columns. With the groups above, that is 26
            // + 180 + 4 = 210 columns.
            var columns = tableHeads.SelectMany(x => x.Value.Select(s => s)).ToList();

            // Both counters start at zero and are built up step by step, so each part of the
            // layout is counted separately.
            int columnCount = 0;
            int rowCount = 0;

            // Кол-во столбцов всех параметров шапок
            columnCount += columns.Count;

            // Кол-во строк спецификации
            rowCount++; // Разделяющая строка
            rowCount++; // Сквозная шапка
            rowCount++; // Разделяющая строка
            // colCount here is the number of info rows produced by CombineRows, five, not a column
            // count.
            rowCount += colCount; // Кол-во строк основной инфы
            rowCount++; // Разделяющая строка
            rowCount += 2; // Шапка таблицы
            // The total is 3 + 5 + 1 + 2 + panels.Count = 11 + panels.Count. It must equal the
            // number of rows appended below, so that the grid size matches the data.
            rowCount += panels.Count; // Кол-во строк данных панелей

            // Сбор всех строк таблицы в список
            List<RowData> rows = new List<RowData>();
            // The append order is fixed: seam (row 0), title (1), seam (2), five info rows (3 to
            // 7), seam (8), two header rows (9 and 10), then one row per panel from row 11. The
            // heights and merges below assume these indices.
            AddSeam(rows);
            AddTitleRow(rows, title);
            AddSeam(rows);
            AddGeneralInfoRows(rows, rowsList);
            AddSeam(rows);
            AddTableHeadRows(rows, tableHeads, hooksNames);
            AddPanelDataRows(rows, panels, hooksNames);

            // Форматирование ширины столбцов
            List<int> widithSizes = columns.Select(c => c.Value).ToList();
            // Widths come from the same flattened column list, so entry i of ColumnMetadata sizes
            // column i of the data.
            var widthDimsProps = GetDimPropsFromSizes(widithSizes);

            // Форматирование высоты строк
            List<int> heightSizes = new List<int>();
            // One height is given per row, in the same order the rows were appended: 10, 40, 10,
            // five of 25, 20, then 40 and 100 for the two header rows, then 25 for each panel.
            heightSizes.Add(10);    // Разделяющая строка 1
            heightSizes.Add(40);    // Сквозная шапка
            heightSizes.Add(10);    // Разделяющая строка 2
            heightSizes.AddRange(Enumerable.Repeat(25, colCount));  // Информация об объекте
            heightSizes.Add(20);    // Разделяющая строка 3
            heightSizes.AddRange(new List<int>() { 40, 100 });  // Шапка таблицы
            heightSizes.AddRange(Enumerable.Repeat(25, panels.Count).ToList());    // Данные панелей
            var heightDimsProps = GetDimPropsFromSizes(heightSizes);

            // Задание слияния ячеек
            var hooksCounts = tableHeads.Select(m => m.Value.Count).ToList();

            // Merge ranges are zero-based with exclusive ends. Each LineByLineMerge call takes the
            // column spans, a start column, a start row and a row count.
            List<GridRange> gridRanges = new List<GridRange>();
            // Rows 0, 1 and 2 are each merged across all columns, so the title cell in row 1 spans
            // the sheet width.
            gridRanges.AddRange
            (LineByLineMerge(new List<int>() { columnCount }, 0, 0, 1, sheetId)); // Разделяющая строка 1
            gridRanges.AddRange
            (LineByLineMerge(new List<int>() { columnCount }, 0, 1, 1, sheetId)); // Сквозная шапка
            gridRanges.AddRange
            (LineByLineMerge(new List<int>() { columnCount }, 0, 2, 1, sheetId)); // Разделяющая строка 2
            // Each of rows 3 to 7 gets the same pattern: columns 2 to 5, 6 to 7 and 8 to 9 are
            // merged, while the one-column spans at 0 and 1 are left alone.
            gridRanges.AddRange
            (LineByLineMerge(shiftParts, 0, 3, colCount, sheetId)); // Информация об объекте
            // Row 8 (3 + 5) is the seam between the info block and the table header.
            gridRanges.AddRange
            (LineByLineMerge(new List<int>() { columnCount }, 0, 3 + colCount, 1, sheetId)); // Разделяющая строка 3
            // Row 9 merges each group caption over the group's column count, and the one-column ID
            // group is skipped. Row 10, which holds the leaf labels, is not merged.
            gridRanges.AddRange
            (LineByLineMerge(hooksCounts, 0, 3 + colCount + 1, 1, sheetId)); // Шапка таблицы

            // Создание объекта Sheet для Google Docs
            Sheet sheet = new Sheet()
            {
                Properties = new SheetProperties()
                {
                    Title = "Панели", // Заголовок листа
                    SheetId = sheetId, // Номер листа
                    GridProperties = new GridProperties()
                    {
                        ColumnCount = columnCount, // Количество колонок
                        RowCount = rowCount,  // Количество строк
                    },
                    TabColor = new Google.Apis.Sheets.v4.Data.Color()  // Цвет вкладки
                    {
                        Red = 1.0f,
                        Green = 0.3f,
                        Blue = 0.4f
                    }
                },
                Data = new List<GridData>()
                {
                    new GridData()
                    {
                        // Column and row metadata start at index 0, as the row data does, so all
                        // three lists describe the same grid.
                        RowData = rows,
                        ColumnMetadata = widthDimsProps,
                        RowMetadata = heightDimsProps
                    }
                },
                Merges = gridRanges
            };
            return sheet;
        }

        // Метод для формирования таблицы подсистемы
        private static Sheet ConstructSubSysSheet(List<DataTable> subSysDataTables, int sheetId)
        {
            // Цвета шапки
            List<string> hexColors = new List<string> { "#F2F2F2", "#434343", "#7693c3", "#b8d3d4", "#39747b", "#9dbe86", "#8a81a3", "#FCF1C7", "#BD7145" };

            // Размеры столбцов
            List<DimensionProperties> widthDimsProps = GetDimPropsFromSizes(
                new List<int>()
                {
                30, // № п/п
                50, // Артикул
                75, // Название
                175, // Полное название
                500, // Название артикула
                70, // Ед. Изм.
                50, // Кол - во
                70, // Ед. Изм. упаковки
                120, // Кол - во упаковок
                });
            // Кол-во колонок
            int columnCount = subSysDataTables.First().Columns.Count;

            // Кол-во строк
            int rowCount = subSysDataTables.Sum(t => t.Rows.Count) + 1;

            // Формирование таблицы
            List<RowData> rows = new List<RowData>();

            // Сбор названий колонок
            List<string> names = subSysDataTables.First().Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();

            // Формирование шапки
            RowData firstRow = new RowData()
            {
                Values = new List<CellData>()
            };
            // Header cells follow the column order of the first table, and every table is expected
            // to share those columns. The list must be non-empty because First is used. At most
            // nine columns fit, because column i takes hexColors[i].
            for (int i = 0; i < names.Count; i++)
            {
                string hex = hexColors[i];
                // Converts the palette entry for this column into a Sheets colour used as the
                // header background.
                var backgroundColor = Utils.ConvertColorFromHex(hex, out float shade);
                var textColor = new Google.Apis.Sheets.v4.Data.Color()
                {
                    Red = 0,
                    Green = 0,
                    Blue = 0,
                };
                // Only the ID header gets white text; every other header stays black.
                if (names[i] == "ID")
                {
                    textColor = new Google.Apis.Sheets.v4.Data.Color()
                    {
                        Red = 1,
                        Green = 1,
                        Blue = 1,
                    };
                }

                string name = string.Empty;
                // Maps known column names to displayed labels, most of them Russian. A name not
                // listed leaves the header text empty, and Units and PackUnits both show the same
                // unit label.
                switch (names[i])
                {
                    case "No": name = "No"; break;
                    case "ID": name = "ID"; break;
                    case "Article": name = "Артикул"; break;
                    case "Name": name = "Название"; break;
                    case "FullName": name = "Полное название"; break;
                    case "Value": name = "Кол-во"; break;
                    case "Units": name = "Ед. изм."; break;
                    case "PackValue": name = "Кол-во упаковок"; break;
                    case "PackUnits": name = "Ед. изм."; break;
                }
                // Headers are stored as TEXT, centred both ways and wrapped with legacy wrapping.
                CellData headerCell = new CellData
                {
                    UserEnteredValue = new ExtendedValue { StringValue = name },
                    UserEnteredFormat = new CellFormat
                    {
                        NumberFormat = new NumberFormat()
                        {
                            Type = "TEXT"
                        },
                        HorizontalAlignment = "CENTER",
                        VerticalAlignment = "MIDDLE",
                        WrapStrategy = "LEGACY_WRAP",
                        TextFormat = new TextFormat()
                        {
                            ForegroundColorStyle = new ColorStyle()
                            {
                                RgbColor = textColor
                            }
                        },
                        BackgroundColorStyle = new ColorStyle()
                        {
                            RgbColor = backgroundColor
                        }
                    }
                };
                firstRow.Values.Add(headerCell);
            }
            rows.Add(firstRow);

            // Формирование строк
            foreach (DataTable table in subSysDataTables)
            {
                // The index i restarts for each table, so the white and grey banding starts again
                // at white on the first row of every table.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var hexColor = new Google.Apis.Sheets.v4.Data.Color() { Red = 1, Green = 1, Blue = 1 };
                    // Odd rows within a table get a light grey of 0.95 on each channel; even rows
                    // stay white.
                    if (i % 2 != 0) hexColor = new Google.Apis.Sheets.v4.Data.Color() { Red = 0.95f, Green = 0.95f, Blue = 0.95f };

                    DataRow dataRow = table.Rows[i]; // Группа

                    RowData row = new RowData();
                    row.Values = new List<CellData>();

                    // Cells are written in this table's own column order, which must match the
                    // header order taken from the first table.
                    foreach (DataColumn col in table.Columns)
                    {
                        var alignment = "CENTER";
                        // Name and FullName hold longer text and are left-aligned; every other
                        // column is centred.
                        if (col.ColumnName == "Name" || col.ColumnName == "FullName")
                        {
                            alignment = "LEFT";
                        }

                        // Every value, numeric or not, goes through ToString and is stored as a
                        // string in TEXT format, so the sheet does not treat these as numbers. A
                        // DBNull value becomes an empty string.
                        var cellValue = dataRow[col].ToString();

                        CellData dataCell = new CellData
                        {
                            UserEnteredValue = new ExtendedValue { StringValue = cellValue },
                            UserEnteredFormat = new CellFormat
                            {
                                NumberFormat = new NumberFormat()
                                {
                                    Type = "TEXT"
                                },
                                HorizontalAlignment = alignment,
                                VerticalAlignment = "MIDDLE",
                                WrapStrategy = "LEGACY_WRAP",
                                BackgroundColorStyle = new ColorStyle()
                                {
                                    RgbColor = hexColor
                                }
                            }
                        };
                        row.Values.Add(dataCell);
                    }
                    rows.Add(row);
                }
            }

            // Ширина строк свода
            var rowSize = new List<int>() { 75 };
            // The header row is 75 pixels high. Every other row gets a PixelSize of 25, one per
            // data row.
            rowSize.AddRange(Enumerable.Repeat(25, rowCount - 1).ToList());
            // The heights start at row 0 with the 75-pixel header, so the list length equals
            // rowCount.
            List<DimensionProperties> heightDimsProps = GetDimPropsFromSizes(rowSize);

            // Создание объекта Sheet для Google Docs
            Sheet sheet = new Sheet()
            {
                Properties = new SheetProperties()
                {
                    Title = "Подсистема", // Заголовок листа
                    SheetId = sheetId, // Номер листа
                    GridProperties = new GridProperties()
                    {
                        ColumnCount = columnCount, // Количество колонок
                        RowCount = rowCount,  // Количество строк
                    },
                    TabColor = new Google.Apis.Sheets.v4.Data.Color()  // Цвет вкладки
                    {
                        Red = 0.3f,
                        Green = 0.3f,
                        Blue = 0.3f
                    }
                },
                Data = new List<GridData>()
                {
                    new GridData()
                    {
                        // This sheet sets no merges; each header and data cell stands alone.
                        RowData = rows,
                        ColumnMetadata = widthDimsProps,
                        RowMetadata = heightDimsProps
                    }
                }
            };
            return sheet;
        }

        // Создание массива DimensionProperties из ширины столбцов
        private static List<DimensionProperties> GetDimPropsFromSizes(List<int> columnSizes)
        {
            // Produces one DimensionProperties per size, in list order. The same helper serves
            // both column widths and row heights, since both apply PixelSize to consecutive
            // indices starting at 0.
            return columnSizes.Select(s => new DimensionProperties { PixelSize = s }).ToList();
        }

        // Объединение ячеек с некоторым интервалом (для спецификации)
        private static List<GridRange> LineByLineMerge(List<int> xPartsList, int xStartIndex, int yStartIndex, int yLength, int SheetID)
        {
            // Walks the column spans left to right from xStartIndex. For each span wider than one
            // column it emits a one-row range for each of yLength rows. Example with spans
            // {1,1,4,2,2} from column 0: [0,1) and [1,2) are skipped, while [2,6), [6,8) and
            // [8,10) are merged in every row.
            var mergeRequestList = new List<GridRange>();

            for (int i = 0; i < xPartsList.Count; i++)
            {
                int endColumnIndex = xStartIndex + xPartsList[i];

                // A one-column span needs no merge and only moves the cursor on.
                if ((endColumnIndex - xStartIndex) > 1)
                {
                    for (int q = 0; q < yLength; q++)
                    {
                        // Ranges are emitted one row at a time because a single block range would
                        // join all rows into one cell. This way each info row keeps its own merged
                        // key and value.
                        var mergerange = new GridRange()
                        {
                            StartColumnIndex = xStartIndex,
                            EndColumnIndex = endColumnIndex,
                            StartRowIndex = yStartIndex + q,
                            EndRowIndex = yStartIndex + q + 1,
                            SheetId = SheetID
                        };
                        mergeRequestList.Add(mergerange);
                    }
                }

                // The cursor advances after every span, merged or not, so the next span starts
                // where this one ended.
                xStartIndex = endColumnIndex;
            }

            return mergeRequestList;
        }


        // Добавление вложенных ячеек панелей
        public static void AddPanelDataRows(List<RowData> rows, List<Panel> panels, List<string> hooksNames)
        {
            // Appends one row per panel in list order. Each row must supply its cells in the same
            // order as the flattened header columns built in ConstructPanelsSheet.
            for (int p = 0; p < panels.Count; p++)
            {
                var hexColor = new Google.Apis.Sheets.v4.Data.Color() { Red = 1, Green = 1, Blue = 1 };
                // Odd panel indices get a light grey background, even ones white, which bands the
                // table.
                if (p % 2 != 0) hexColor = new Google.Apis.Sheets.v4.Data.Color() { Red = 0.95f, Green = 0.95f, Blue = 0.95f };

                RowData rowData = new RowData();
                rowData.Values = new List<CellData>();


                Panel pn = panels[p];

                string description = GetDescription(pn); // Описание
                string id = pn.ID; // Артикул
                string desrc = description; // Название

                // The type code is the fourth hyphen-separated part of the ID. An ID with fewer
                // than four parts throws here.
                string type = pn.ID.Split('-')[3]; // Тип
                string block = pn.Petal.ToString(); // Блок
                // Grid positions are stored zero-based and shown one-based.
                string column = (pn.Position.Column + 1).ToString(); // Столбец
                string row = (pn.Position.Row + 1).ToString(); // Ряд
                Material mt = pn.Material; // Материал
                int quantityPiece = 1; // Кол-во штук
                int numHooks = pn.Hooks.Count; // Кол-во отверстий
                string width = pn.Length.ToString("0.0"); // ширина
                string height = pn.Height.ToString("0.0"); // высота
                // When TurnToFabrication is set, the Finished dimension Width column gets Height
                // and the Height column gets Length; otherwise they get Length and Height in that
                // order. The Dimensions in place columns at the end always get Length, then
                // Height.
                string trueHeight = pn.TurnToFabrication ? pn.Height.ToString("0.0"): pn.Length.ToString("0.0"); // ширина в проекте
                string trueLength = pn.TurnToFabrication ? pn.Length.ToString("0.0") : pn.Height.ToString("0.0"); // длина в проекте
                string thickness = pn.Thickness.ToString("0.0"); // толщина
                string square = pn.CalculateSquare().ToString("0.0"); // кв. м.
                // Keeps only the text after the last slash of the face and edge strings, trimmed.
                // A string without a slash is kept whole.
                string face = pn.Material.Face.Split('/').Last().Trim(); // покрытие лицевое
                string edge = pn.Material.Edge.Split('/').Last().Trim(); // кромка
                // Gives the perimeter in metres as 2 × (Length + Height) / 1000, rounded up to
                // hundredths and shown with one decimal. For 2800 × 1261: 4061 / 1000 × 2 = 8.122,
                // × 100 = 812.2, ceiling 813, / 100 = 8.13, written as 8.1.
                string perimeter = (Math.Ceiling((pn.Length + pn.Height) / 1000.0 * 2 * 100) / 100).ToString("0.0"); // периметр
                string slidersNum = ""; // кол-во пропилов под регулировку по высоте
                string hingesNum = ""; // кол-во пропилов под регулировку по ширине
                string VL = pn.VL.ToString("0.0"); // зажим VL2303
                string VR = pn.VR.ToString("0.0"); // зажим VR2303

                // Hook coordinates come back grouped by hook name and are flattened into number
                // cells in the dictionary's enumeration order. Their count decides whether the
                // four trailing cells land under Orientation, Hooks Count, True Width and True
                // Height.
                Dictionary<string, List<string>> hooks = Utils.GetHooksCoordinates(pn.Hooks, hooksNames); // отверстия
                var hooksList = hooks.SelectMany(x => x.Value.Select(v => new KeyValuePair<string, string>(v, "numDouble"))).ToList();
                string orientation = pn.TurnToFabrication ? "вертикально" : "горизонтально"; // ориентация

                var cells = new List<KeyValuePair<string, string>>();
                // These 26 cells fill the columns before the hook groups. They are: ID, 7 general,
                // 5 finished dimension (one blank), 3 coating and edge, 2 supplementary, 6 miter
                // plates where only the last, cutter passes, is set to 2, and the VL and VR claw
                // positions.
                cells.AddRange(new List<KeyValuePair<string, string>>() // Ячейки информации о панели
                {
                    new KeyValuePair<string, string>( id, "text"),
                    new KeyValuePair<string, string>( desrc, "text"),
                    new KeyValuePair<string, string>( type, "text"),

                    new KeyValuePair<string, string>( block, "numInt"),
                    new KeyValuePair<string, string>( column, "numInt"),
                    new KeyValuePair<string, string>( row, "numInt"),

                    new KeyValuePair<string, string>( mt.Name, "text"),
                    new KeyValuePair<string, string>( quantityPiece.ToString(), "numInt"),

                    new KeyValuePair<string, string>( trueHeight, "numDouble"), // true width
                    new KeyValuePair<string, string>( trueLength, "numDouble"), // true height
                    new KeyValuePair<string, string>( "", "text"), // empty
                    new KeyValuePair<string, string>( thickness, "numDouble"),

                    new KeyValuePair<string, string>( square, "numDouble"),
                    new KeyValuePair<string, string>( face, "text"),
                    
                    new KeyValuePair<string, string>( edge, "text"),
                    new KeyValuePair<string, string>( perimeter, "numDouble"),
                    new KeyValuePair<string, string>( slidersNum, "text"),
                    new KeyValuePair<string, string>( hingesNum, "text"),

                    new KeyValuePair<string, string>( "", "text"),
                    new KeyValuePair<string, string>( "", "text"),
                    new KeyValuePair<string, string>( "", "text"),
                    new KeyValuePair<string, string>( "", "text"),
                    new KeyValuePair<string, string>( "", "text"),

                    new KeyValuePair<string, string>( "2", "numInt"),

                    new KeyValuePair<string, string>( VL, "numDouble"),
                    new KeyValuePair<string, string>( VR, "numDouble"),
                });
                // Hook values follow directly after the claw columns, so they fall under the 45
                // hook groups in order.
                cells.AddRange(hooksList);
                cells.Add(new KeyValuePair<string, string>(orientation, "text"));
                cells.Add(new KeyValuePair<string, string>(numHooks.ToString(), "numInt"));
                cells.Add(new KeyValuePair<string, string>(width, "numDouble"));
                cells.Add(new KeyValuePair<string, string>(height, "numDouble"));

                foreach (var cell in cells)
                {
                    var cellData = new CellData()
                    {
                        UserEnteredFormat = new CellFormat()
                        {
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "MIDDLE",
                            BackgroundColorStyle = new ColorStyle()
                            {
                                RgbColor = hexColor
                            }
                        }
                    };

                    // An empty string leaves UserEnteredValue unset, so the cell carries only
                    // background and alignment. This is what keeps the blank columns and the empty
                    // slidersNum and hingesNum cells empty.
                    if (cell.Key != string.Empty)
                    {
                        // The second element of each pair selects the cell kind. A kind other than
                        // text, numDouble or numInt leaves the cell without a value.
                        switch (cell.Value)
                        {
                            case "text":
                                cellData.UserEnteredValue = new ExtendedValue { StringValue = cell.Key };
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat()
                                {
                                    Type = "TEXT"
                                };
                                break;
                            case "numDouble":
                                // Values were formatted with ToString in the current culture and
                                // are parsed back the same way, so the decimal separator matches.
                                // A string that is not a number throws FormatException.
                                var num = double.Parse(cell.Key);
                                cellData.UserEnteredValue = new ExtendedValue { NumberValue = num };
                                // Doubles are sent as real numbers with pattern 0.0, so the sheet
                                // shows one decimal while keeping the parsed value.
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat()
                                {
                                    Type = "NUMBER",
                                    Pattern = "0.0",
                                };
                                break;
                            case "numInt":
                                // Integer cells use pattern #, so they show without decimals.
                                var intnum = int.Parse(cell.Key);
                                cellData.UserEnteredValue = new ExtendedValue { NumberValue = intnum };
                                cellData.UserEnteredFormat.NumberFormat = new NumberFormat()
                                {
                                    Type = "NUMBER",
                                    Pattern = "#",
                                };
                                break;
                        }
                    }
                    rowData.Values.Add(cellData);
                }

                rows.Add(rowData);
            }
        }

        // Информация об объекте
        private static string GetDescription(Panel panel)
        {
            // Builds a label from the type code: s for straight cladding, c for a 90 degree
            // outside corner, u for a 180 degree outside corner, d for a door. Any other code
            // returns an empty string.
            var type = panel.ID.Split('-')[3];
            // The length tested is Length when TurnToFabrication is set, otherwise Height, which
            // is the same value placed in the Finished dimension Height column.
            double length = panel.TurnToFabrication ? panel.Length : panel.Height;
            string row = (panel.Position.Row + 1).ToString();
            string material = panel.Material.Name;

            string desrc = string.Empty;
            switch (type)
            {
                case "s":
                    // Only a length of exactly 1261 adds the 2800-1261 suffix. The test is an
                    // exact double comparison, so a value such as 1261.0001 gets the plain label.
                    if (length == 1261) desrc = "od-h-wall cladding straight" + " " + material + "_2800-1261_row" + row;
                    else desrc = "od-h-wall cladding straight" + " " + material + "_row" + row;
                    break;
                case "c":
                    desrc = "od-h-outside corner 90-" + material + "_row" + row;
                    break;
                case "u":
                    desrc = "od-h-outside corner 180-" + material + "_row" + row;
                    break;
                case "d":
                    desrc = "od-h-door_row" + row;
                    break;
                default: break;
            }

            return desrc;
        }

        // Добавление ячеек заголовка таблицы
        public static void AddTableHeadRows(List<RowData> rows, List<KeyValuePair<string, List<KeyValuePair<string, int>>>> title, List<string> hooksNames)
        {
            // Builds the two header rows. Row one has each group caption followed by blank cells
            // for the rest of the group's width, which LineByLineMerge joins later. Row two has
            // every leaf label. Palette entry i colours group i, and groups beyond the eighth fall
            // back to a light grey.
            List<string> hexColors = new List<string> { "#434343", "#F2F2F2", "#a9c2e1", "#7693c3", "#b8d3d4", "#39747b", "#9dbe86", "#8a81a3" };

            RowData firstRow = new RowData();
            firstRow.Values = new List<CellData>();

            RowData secondRow = new RowData();
            secondRow.Values = new List<CellData>();

            // One-pixel white borders separate the header cells against the coloured backgrounds.
            var border = new Google.Apis.Sheets.v4.Data.Border()
            {
                Width = 1,
                Style = "SOLID",
                Color = new Google.Apis.Sheets.v4.Data.Color()
                {
                    Red = 1.0f,
                    Green = 1.0f,
                    Blue = 1.0f,
                }
            };

            var padding = new Google.Apis.Sheets.v4.Data.Padding()
            {
                Left = 5,
                Top = 5,
                Right = 5,
                Bottom = 5,
            };
            for (int i = 0; i < title.Count; i++)
            {
                string key = title[i].Key;
                List<KeyValuePair<string, int>> list = title[i].Value;

                var hexColor = Utils.ConvertColorFromHex("#e1e1e1", out float shade);
                // The shade output from the conversion decides the text colour further down, so it
                // is reassigned together with the colour.
                if (i < hexColors.Count) hexColor = Utils.ConvertColorFromHex(hexColors[i], out shade);

                // A hook group is recognised by a caption starting with a hook name. Its suffix 1,
                // 2 or 3 picks a dark grey of 0.20, 0.30 or 0.40 and sets shade to 0, so the
                // caption is drawn in white.
                if (hooksNames.Where(h => title[i].Key.StartsWith(h)).Any())
                {
                    switch (title[i].Key.Last())
                    {
                        case '1':
                            hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.20f, Green = 0.20f, Blue = 0.20f };
                            shade = 0;
                            break;
                        case '2':
                            hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.30f, Green = 0.30f, Blue = 0.30f };
                            shade = 0;
                            break;
                        case '3':
                            hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.40f, Green = 0.40f, Blue = 0.40f };
                            shade = 0;
                            break;
                    }
                }
                var tColor = new Google.Apis.Sheets.v4.Data.Color()
                {
                    Red = 0,
                    Green = 0,
                    Blue = 0,
                };
                // Text turns white when the background shade is below 0.33 and stays black
                // otherwise.
                if (shade < 0.33)
                {
                    tColor = new Google.Apis.Sheets.v4.Data.Color()
                    {
                        Red = 1,
                        Green = 1,
                        Blue = 1,
                    };
                }
                // Alpha is set on the Color object that both the caption and the filler cells
                // reference, so every first-row cell of the group shares it.
                hexColor.Alpha = 0.5f;

                CellData headerCell = new CellData
                {
                    UserEnteredValue = new ExtendedValue { StringValue = key },
                    UserEnteredFormat = new CellFormat
                    {
                        Borders = new Borders()
                        {
                            Left = border,
                            Top = border,
                            Right = border,
                            Bottom = border,
                        },
                        HorizontalAlignment = "CENTER",
                        VerticalAlignment = "MIDDLE",
                        WrapStrategy = "WRAP",
                        TextFormat = new TextFormat()
                        {
                            Bold = true,
                            FontSize = 10,
                            ForegroundColor = tColor
                        },
                        BackgroundColorStyle = new ColorStyle()
                        {
                            RgbColor = hexColor
                        },
                        Padding = padding
                    }
                };

                firstRow.Values.Add(headerCell);

                // Filler cells pad the first row to the group's width. Without them each later
                // caption would sit left of its own columns.
                for (int n = 0; n < title[i].Value.Count - 1; n++)
                {
                    var emptyCell = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { },
                        UserEnteredFormat = new CellFormat
                        {
                            Borders = new Borders()
                            {
                                Left = border,
                                Top = border,
                                Right = border,
                                Bottom = border,
                            },
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "MIDDLE",
                            WrapStrategy = "WRAP",
                            BackgroundColorStyle = new ColorStyle()
                            {
                                RgbColor = hexColor
                            },
                            Padding = padding
                        }
                    };
                    firstRow.Values.Add(emptyCell);
                }

                foreach (var val in list)
                {
                    int angle = 0;

                    // The coordinate labels X, Y, D and Z get their own light greys, from 0.85
                    // down to 0.70, with black text. Both values carry over to any later labels in
                    // the same group.
                    if (new List<string>() { "X", "Y", "D", "Z" }.Contains(val.Key))
                    {
                        switch (val.Key)
                        {
                            case "X": hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.85f, Green = 0.85f, Blue = 0.85f }; break;
                            case "Y": hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.80f, Green = 0.80f, Blue = 0.80f }; break;
                            case "D": hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.75f, Green = 0.75f, Blue = 0.75f }; break;
                            case "Z": hexColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0.70f, Green = 0.70f, Blue = 0.70f }; break;
                        }
                        tColor = new Google.Apis.Sheets.v4.Data.Color { Red = 0, Green = 0, Blue = 0 };
                    }

                    // Labels longer than two characters are rotated 90 degrees to fit narrow
                    // columns. Two-character labels such as ID, VL and X stay horizontal.
                    if (val.Key.Length > 2) { angle = 90; }
                    CellData textCell = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = val.Key },
                        UserEnteredFormat = new CellFormat
                        {
                            Borders = new Borders()
                            {
                                Left = border,
                                Top = border,
                                Right = border,
                                Bottom = border,
                            },
                            HorizontalAlignment = "CENTER",
                            VerticalAlignment = "BOTTOM",
                            WrapStrategy = "WRAP",
                            TextFormat = new TextFormat()
                            {
                                Bold = false,
                                FontSize = 10,
                                ForegroundColor = tColor
                            },
                            TextRotation = new TextRotation()
                            {
                                Angle = angle
                            },
                            BackgroundColorStyle = new ColorStyle()
                            {
                                RgbColor = hexColor
                            },
                            Padding = padding
                        }
                    };
                    secondRow.Values.Add(textCell);
                }
            }
            // The caption row is added before the label row, which makes them rows 9 and 10 of the
            // panel sheet.
            rows.Add(firstRow);
            rows.Add(secondRow);
        }

        // Создание разделительной строчки
        private static void AddSeam(List<RowData> rows)
        {
            // A spacer row with one empty-string cell. The caller sets its height through row
            // metadata and merges it across the full width.
            RowData rowData = new RowData()
            {
                Values = new List<CellData>
                {
                    new CellData() { UserEnteredValue = new ExtendedValue() { StringValue = "" }, },
                }
            };
            rows.Add(rowData);
        }

        // Добавление заголовка
        private static void AddTitleRow(List<RowData> rows, string title)
        {
            // A single large bold cell with left padding. The merge of row 1 across all columns
            // lets the title run past the first column.
            RowData rowData = new RowData()
            {
                Values = new List<CellData>
                {
                    new CellData() { UserEnteredValue = new ExtendedValue() { StringValue = title },
                    UserEnteredFormat = new CellFormat()
                    {
                        HorizontalAlignment = "LEFT",
                        VerticalAlignment = "MIDDLE",
                        TextFormat = new TextFormat()
                        {
                            FontSize = 18,
                            Bold = true
                        },
                        Padding = new Google.Apis.Sheets.v4.Data.Padding()
                        {
                            Left = 30,
                        }
                    }},
                }
            };
            rows.Add(rowData);
        }

        // Добавление вложенных ячеек генеральной информации
        public static void AddGeneralInfoRows(List<RowData> rows, List<List<GICell>> rowsList)
        {
            // Рамки таблицы
            Google.Apis.Sheets.v4.Data.Color black = Utils.ConvertColorFromHex("#000000", out float shade);

            // Black one-pixel borders outline every info cell, including the blank filler cells
            // inserted by ShiftColumns.
            Google.Apis.Sheets.v4.Data.Border border = new Google.Apis.Sheets.v4.Data.Border()
            {
                Width = 1,
                Style = "SOLID",
                Color = black
            };

            // Writes each prepared row as it is. Text, alignment and boldness come from the GICell
            // values set up by CombineRows and ShiftColumns.
            foreach (var infoRow in rowsList)
            {
                RowData rowData = new RowData();
                rowData.Values = new List<CellData>();

                foreach (var infoCell in infoRow)
                {
                    CellData cell = new CellData
                    {
                        UserEnteredValue = new ExtendedValue { StringValue = infoCell.Name },
                        UserEnteredFormat = new CellFormat
                        {
                            HorizontalAlignment = infoCell.HAlignment,
                            VerticalAlignment = "MIDDLE",
                            WrapStrategy = "WRAP",
                            TextFormat = new TextFormat()
                            {
                                FontSize = 10,
                                Bold = infoCell.TextBold
                            },
                            Borders = new Borders()
                            {
                                Left = border,
                                Top = border,
                                Right = border,
                                Bottom = border,
                            }
                        }
                    };
                    rowData.Values.Add(cell);
                }
                rows.Add(rowData);
            }
        }

        // Увеличение кол-ва столбцов для избежания слияния из-за длинных обозначений
        private static void ShiftColumns(List<List<GICell>> rowsList, List<int> shiftParts)
        {
            // Each row starts as K0 V0 K1 V1 K2 V2. For span j, shiftParts[j] − 1 blank cells are
            // inserted right after cell j, working right to left so the positions of earlier cells
            // stay valid. With {1,1,4,2,2} this gives K0 V0 K1 _ _ _ V1 _ K2 _ V2, which is 11
            // cells. The sixth cell has no span entry and stays one column wide.
            for (int i = 0; i < rowsList.Count; i++)
            {
                for (int j = shiftParts.Count - 1; j >= 0; j--)
                {
                    var extraCells = shiftParts[j];
                    for (int z = 1; z < extraCells; z++)
                    {
                        rowsList[i].Insert(j + 1, new GICell("", "CENTER", false));
                    }
                }
            }
        }

        // Разбитие ячеек общей информации по строкам
        private static List<List<GICell>> CombineRows(List<KeyValuePair<string, string>> generalInfo, int rowsCount)
        {
            // Splits the pairs into consecutive groups of rowsCount; with 15 pairs and 5 that
            // makes three groups. Row i is then built from the i-th pair of every group, so the
            // groups sit side by side and row 0 holds Project, Quantity of parts and Panel
            // straight.
            List<List<GICell>> rows = new List<List<GICell>>();
            List<List<KeyValuePair<string, string>>> cellLists = generalInfo
                .Select((i, index) => new { i, index })
                .GroupBy(group => group.index / rowsCount, element => element.i)
                .Select(grp => grp.ToList())
                .ToList();

            for (int i = 0; i < rowsCount; i++)
            {
                List<GICell> GICellList = new List<GICell>();
                foreach (var cellPair in cellLists)
                {
                    // Keys are right-aligned in plain text and values are centred in bold. Every
                    // group must hold at least rowsCount pairs, since cellPair[i] is read for each
                    // row.
                    GICellList.Add(new GICell(cellPair[i].Key, "RIGHT", false));
                    GICellList.Add(new GICell(cellPair[i].Value, "CENTER", true));
                }
                rows.Add(GICellList);
            }

            return rows;
        }

        /// <summary>
        /// Reads the five project fields from the ProjectInfo section of the active Rhino
        /// document's string table, so an active document is required. It is called both for the
        /// spreadsheet title and for the info block of the panel sheet.
        /// </summary>
        private static void GetProjectParameters
            (out string projectName, out string builing, out string stage, out string floor, out string petal)
        {
            var stringTable = RhinoDoc.ActiveDoc.Strings;

            projectName = stringTable.GetValue("ProjectInfo", "ProjectName");
            builing = stringTable.GetValue("ProjectInfo", "Building");
            stage = stringTable.GetValue("ProjectInfo", "Stage");
            floor = stringTable.GetValue("ProjectInfo", "Floor");
            petal = stringTable.GetValue("ProjectInfo", "Petal");
        }
    }
}
