// Stand-in for the Google Sheets v4 client (Google.Apis.Sheets.v4), written for this project: no server.
// Spreadsheets.Create keeps the spreadsheet as Sheets API JSON in <EVRONO_GOOGLE_DIR>/<id>.json and
// returns it with its new id and URL; Spreadsheets.Values.Get reads the formatted cell values of an
// A1 range from that file, as Google returns them (strings, trailing empty cells and rows left out).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer) { Spreadsheets = new SpreadsheetsResource(this); }
        public override string Name => "sheets";
        public SpreadsheetsResource Spreadsheets { get; }

        public static class Scope
        {
            public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
        }

        internal static readonly string[] WriteScopes =
            { Scope.Spreadsheets, "https://www.googleapis.com/auth/drive", "https://www.googleapis.com/auth/drive.file" };
        internal static readonly string[] ReadScopes = WriteScopes.Concat(new[]
            { Scope.Spreadsheets + ".readonly", "https://www.googleapis.com/auth/drive.readonly" }).ToArray();
    }

    public class SpreadsheetsResource
    {
        readonly SheetsService service;
        internal SpreadsheetsResource(SheetsService service) { this.service = service; Values = new ValuesResource(service); }
        public ValuesResource Values { get; }

        public ClientServiceRequest<Spreadsheet> Create(Spreadsheet body) => new ClientServiceRequest<Spreadsheet>(() =>
        {
            service.Authorize(SheetsService.WriteScopes);
            var s = LocalStore.Copy(body);
            s.SpreadsheetId = LocalStore.NewId();
            s.SpreadsheetUrl = "https://docs.google.com/spreadsheets/d/" + s.SpreadsheetId + "/edit";
            s.Properties = s.Properties ?? new SpreadsheetProperties();
            s.Properties.Title = s.Properties.Title ?? "Untitled spreadsheet";
            if (s.Sheets == null || s.Sheets.Count == 0) s.Sheets = new List<Sheet> { new Sheet() };
            var random = new Random();
            for (int i = 0; i < s.Sheets.Count; i++)
            {
                var p = s.Sheets[i].Properties = s.Sheets[i].Properties ?? new SheetProperties();
                p.Index = i;
                p.SheetId = p.SheetId ?? (i == 0 ? 0 : random.Next(1, int.MaxValue));
                p.Title = p.Title ?? "Sheet" + (i + 1);
                var g = p.GridProperties = p.GridProperties ?? new GridProperties();
                g.RowCount = g.RowCount ?? 1000;
                g.ColumnCount = g.ColumnCount ?? 26;
            }
            var dupTitle = s.Sheets.GroupBy(x => x.Properties.Title, StringComparer.OrdinalIgnoreCase).FirstOrDefault(x => x.Count() > 1);
            if (dupTitle != null)
                throw service.Fail(HttpStatusCode.BadRequest, $"Invalid requests: A sheet with the name \"{dupTitle.Key}\" already exists. Please enter another name.");
            var dupId = s.Sheets.GroupBy(x => x.Properties.SheetId).FirstOrDefault(x => x.Count() > 1);
            if (dupId != null)
                throw service.Fail(HttpStatusCode.BadRequest, $"Invalid requests: Duplicate sheet ID: {dupId.Key}");
            LocalStore.Write(s.SpreadsheetId + ".json", s);
            // Like Google's answer, the returned spreadsheet leaves out the grid data.
            foreach (var sheet in s.Sheets) sheet.Data = null;
            return s;
        });

        public class ValuesResource
        {
            readonly SheetsService service;
            internal ValuesResource(SheetsService service) { this.service = service; }

            static readonly Regex A1 = new Regex(@"^([A-Za-z]*)(\d*)(?::([A-Za-z]*)(\d*))?$");

            /// <summary>
            /// Unlike the library's GetRequest, this request has no ValueRenderOption,
            /// DateTimeRenderOption or MajorDimension to set: values are always formatted and given
            /// by rows.
            /// </summary>
            public ClientServiceRequest<ValueRange> Get(string spreadsheetId, string range) => new ClientServiceRequest<ValueRange>(() =>
            {
                service.Authorize(SheetsService.ReadScopes);
                if (!LocalStore.Exists(spreadsheetId)) throw service.Fail(HttpStatusCode.NotFound, "Requested entity was not found.");
                var spreadsheet = LocalStore.Read<Spreadsheet>(spreadsheetId + ".json");

                int bang = range.LastIndexOf('!');
                string name = bang < 0 ? null : Unquote(range.Substring(0, bang)), cells = bang < 0 ? range : range.Substring(bang + 1);
                var m = A1.Match(cells);
                bool isA1 = m.Success && (m.Groups[3].Success || m.Groups[1].Length > 0 && m.Groups[2].Length > 0);
                if (bang < 0 && !isA1) { name = Unquote(cells); cells = ""; } // a range that is only a sheet name
                // A name that is not A1 notation is only tried as a sheet title; Sheets would also
                // resolve it as a named range.
                var sheet = name == null ? spreadsheet.Sheets[0]
                    : spreadsheet.Sheets.FirstOrDefault(x => string.Equals(x.Properties.Title, name, StringComparison.OrdinalIgnoreCase));
                if (sheet == null || cells != "" && !isA1 || bang >= 0 && cells == "")
                    throw service.Fail(HttpStatusCode.BadRequest, "Unable to parse range: " + range);

                var grid = sheet.Properties.GridProperties;
                int c0 = 0, r0 = 0, c1 = (grid?.ColumnCount ?? 26) - 1, r1 = (grid?.RowCount ?? 1000) - 1;
                if (cells != "")
                {
                    c0 = Column(m.Groups[1].Value) ?? 0;
                    r0 = m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value) - 1 : 0;
                    c1 = Math.Min(c1, m.Groups[3].Success ? Column(m.Groups[3].Value) ?? c1 : c0);
                    r1 = Math.Min(r1, m.Groups[3].Success ? (m.Groups[4].Length > 0 ? int.Parse(m.Groups[4].Value) - 1 : r1) : r0);
                }

                var rows = sheet.Data?.FirstOrDefault()?.RowData ?? new List<RowData>();
                var values = new List<IList<object>>();
                for (int r = r0; r <= r1 && r < rows.Count; r++)
                {
                    var rowCells = rows[r]?.Values ?? new List<CellData>();
                    var row = new List<object>();
                    for (int c = c0; c <= c1 && c < rowCells.Count; c++) row.Add(Formatted(rowCells[c]));
                    while (row.Count > 0 && (string)row[row.Count - 1] == "") row.RemoveAt(row.Count - 1);
                    values.Add(row);
                }
                while (values.Count > 0 && values[values.Count - 1].Count == 0) values.RemoveAt(values.Count - 1);

                var title = sheet.Properties.Title;
                if (!Regex.IsMatch(title, @"^[A-Za-z_][A-Za-z0-9_]*$") || Regex.IsMatch(title, @"^[A-Za-z]+\d+$")) title = "'" + title.Replace("'", "''") + "'";
                return new ValueRange
                {
                    Range = $"{title}!{Letters(c0)}{r0 + 1}:{Letters(c1)}{r1 + 1}",
                    MajorDimension = "ROWS",
                    Values = values.Count > 0 ? values : null
                };
            });

            static string Unquote(string name) =>
                name.Length > 1 && name[0] == '\'' && name[name.Length - 1] == '\'' ? name.Substring(1, name.Length - 2).Replace("''", "'") : name;

            static int? Column(string letters) =>
                letters.Length == 0 ? (int?)null : letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1) - 1;

            static string Letters(int column) =>
                column < 26 ? ((char)('A' + column)).ToString() : Letters(column / 26 - 1) + (char)('A' + column % 26);

            // The value as Google formats it for FORMATTED_VALUE (the default render option).
            static string Formatted(CellData cell)
            {
                var v = cell?.EffectiveValue ?? cell?.UserEnteredValue;
                if (v == null) return "";
                if (v.StringValue != null) return v.StringValue;
                if (v.NumberValue is double d)
                {
                    var pattern = cell.UserEnteredFormat?.NumberFormat?.Pattern;
                    // The Sheets pattern goes to .NET as a custom numeric format and
                    // NumberFormat.Type is ignored, so date, time and other patterns whose syntax
                    // differs come out unlike Sheets' text; with no pattern .NET's invariant form
                    // is used instead of Sheets' automatic format.
                    return pattern != null ? d.ToString(pattern, CultureInfo.InvariantCulture) : d.ToString(CultureInfo.InvariantCulture);
                }
                if (v.BoolValue is bool b) return b ? "TRUE" : "FALSE";
                // A cell with only a user-entered formula gives the formula text itself, since
                // nothing is calculated here; Sheets returns the calculated value.
                return v.FormulaValue ?? "";
            }
        }
    }
}
