// Stand-in for the Google Sheets v4 data classes (Google.Apis.Sheets.v4.Data), written for this project:
// the members the program sets or reads, serialized with the Sheets API's camelCase JSON names.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis.Sheets.v4.Data
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Spreadsheet
    {
        public string SpreadsheetId { get; set; }
        public string SpreadsheetUrl { get; set; }
        public SpreadsheetProperties Properties { get; set; }
        public IList<Sheet> Sheets { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SpreadsheetProperties
    {
        public string Title { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Sheet
    {
        public SheetProperties Properties { get; set; }
        public IList<GridData> Data { get; set; }
        public IList<GridRange> Merges { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SheetProperties
    {
        public int? SheetId { get; set; }
        public string Title { get; set; }
        public int? Index { get; set; }
        public GridProperties GridProperties { get; set; }
        public Color TabColor { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GridProperties
    {
        public int? RowCount { get; set; }
        public int? ColumnCount { get; set; }
    }

    /// <summary>
    /// Unlike the library's GridData, this one has no StartRow or StartColumn, so any grid data is
    /// read as starting at the sheet's first row and column.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GridData
    {
        public IList<RowData> RowData { get; set; }
        public IList<DimensionProperties> RowMetadata { get; set; }
        public IList<DimensionProperties> ColumnMetadata { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DimensionProperties
    {
        public int? PixelSize { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RowData
    {
        public IList<CellData> Values { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CellData
    {
        public ExtendedValue UserEnteredValue { get; set; }
        public ExtendedValue EffectiveValue { get; set; }
        public CellFormat UserEnteredFormat { get; set; }
    }

    /// <summary>
    /// The library's ExtendedValue also has ErrorValue; it is missing here, so a cell can hold no
    /// error.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ExtendedValue
    {
        public string StringValue { get; set; }
        public double? NumberValue { get; set; }
        public bool? BoolValue { get; set; }
        public string FormulaValue { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CellFormat
    {
        public NumberFormat NumberFormat { get; set; }
        public ColorStyle BackgroundColorStyle { get; set; }
        public Borders Borders { get; set; }
        public Padding Padding { get; set; }
        public string HorizontalAlignment { get; set; }
        public string VerticalAlignment { get; set; }
        public string WrapStrategy { get; set; }
        public TextFormat TextFormat { get; set; }
        public TextRotation TextRotation { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class NumberFormat
    {
        public string Type { get; set; }
        public string Pattern { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TextFormat
    {
        public Color ForegroundColor { get; set; }
        public ColorStyle ForegroundColorStyle { get; set; }
        public int? FontSize { get; set; }
        public bool? Bold { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TextRotation
    {
        public int? Angle { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Color
    {
        public float? Red { get; set; }
        public float? Green { get; set; }
        public float? Blue { get; set; }
        public float? Alpha { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ColorStyle
    {
        public Color RgbColor { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Borders
    {
        public Border Top { get; set; }
        public Border Bottom { get; set; }
        public Border Left { get; set; }
        public Border Right { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Border
    {
        public string Style { get; set; }
        public int? Width { get; set; }
        public Color Color { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Padding
    {
        public int? Top { get; set; }
        public int? Right { get; set; }
        public int? Bottom { get; set; }
        public int? Left { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GridRange
    {
        public int? SheetId { get; set; }
        public int? StartRowIndex { get; set; }
        public int? EndRowIndex { get; set; }
        public int? StartColumnIndex { get; set; }
        public int? EndColumnIndex { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ValueRange
    {
        public string Range { get; set; }
        public string MajorDimension { get; set; }
        public IList<IList<object>> Values { get; set; }
    }

    // Placeholder: the program only imports it (`using static`).
    public class ConditionValue { }
}
