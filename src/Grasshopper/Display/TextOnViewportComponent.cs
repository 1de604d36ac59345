/*
 * Grasshopper component that draws a JSON list of tables as a screen-space table overlay in the
 * viewport. SolveInstance deserializes the Text input into DataTables, removes fixed columns, and
 * stores the result together with the column and row gaps in properties. DrawViewportWires later
 * reads that shared state on each redraw. It measures every cell, sizes each column by position to
 * its widest cell, lays out a title and all rows top to bottom, then draws a header band, a
 * translucent body rectangle and the text. A null Table means only the base preview is drawn.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Newtonsoft.Json;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace EvroNo.Grasshopper.Display;

public class TextOnViewportComponent : GH_Component
{
    /// <summary>
    /// Set by SolveInstance and read by DrawViewportWires; null whenever the Text input is missing
    /// or empty.
    /// </summary>
    public List<DataTable> Table { get; set; }
    public int ColumnsOffset { get; set; }
    public int RowOffset { get; set; }

    public TextOnViewportComponent() : base("TextOnViewport", "TextOnVP", "Выводит информацию о подсистеме во Вьюперт в виде таблицы.", "EvroNo", "Display") { }

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
        pManager.AddTextParameter("Text", "T", "", GH_ParamAccess.item);
        // Column and row gaps are in screen pixels, defaulting to 10 and 5.
        pManager.AddIntegerParameter("ColumnOffset", "cO", "", GH_ParamAccess.item, 10);
        pManager.AddIntegerParameter("RowOffset", "rO", "", GH_ParamAccess.item, 5);
        pManager.AddBooleanParameter("Compact", "C", "", GH_ParamAccess.item);
        // Only Compact is optional; without Text the solve clears Table.
        pManager[3].Optional = true;
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

    protected override void SolveInstance(IGH_DataAccess DA) {
        string json = string.Empty;
        if (
            DA.GetData(0, ref json) &&
            json != string.Empty &&
            json != null
        ) {
            int columnOffset = 10;
            int rowOffset = 5;
            bool compact = false;

            // If a read fails, the locals keep their defaults of 10, 5 and false.
            DA.GetData(1, ref columnOffset);
            DA.GetData(2, ref rowOffset);
            DA.GetData(3, ref compact);

            ColumnsOffset = columnOffset;
            RowOffset = rowOffset;
            // Each element of the JSON array becomes one DataTable, and their order sets the
            // drawing order.
            var res = JsonConvert.DeserializeObject<List<DataTable>>(json);

            #region hardcode
            // DataColumnCollection.Remove(string) throws ArgumentException when the column is
            // absent, so every table must contain all five of these columns.
            res.ForEach(dt => dt.Columns.Remove("No"));
            res.ForEach(dt => dt.Columns.Remove("Article"));
            res.ForEach(dt => dt.Columns.Remove("FullName"));
            res.ForEach(dt => dt.Columns.Remove("PackValue"));
            res.ForEach(dt => dt.Columns.Remove("PackUnits"));
            // In compact mode Name is removed too, so every table must also have a Name column,
            // and the table-colour tinting of Name cells never applies.
            if (compact)
                res.ForEach(dt => dt.Columns.Remove("Name"));
            #endregion
            Table = res;
        }
        else { Table = null; }
    }
    protected override Bitmap Icon => null;
    public override BoundingBox ClippingBox => default(BoundingBox);
    public override bool IsPreviewCapable => true;
    #region pseudomapsutiki
    /// <summary>
    /// Everything is drawn in 2D screen coordinates, so the overlay stays fixed in the view
    /// regardless of the camera.
    /// </summary>
    public override void DrawViewportWires(IGH_PreviewArgs args) {
        string fontFace = "Arial";
        if (Table == null) {
            base.DrawViewportWires(args);
        } else {
            //NOTE: system measures
            int textHeight = 12;
            // The header band uses alpha 210 and the body alpha 100, so the title strip is the
            // darker of the two.
            Color bodyBackColor = Color.FromArgb(100, 0, 0, 0);
            Color headerBackColor = Color.FromArgb(210, 0, 0, 0);
            List<int> columnsMain = new();
            int maxRowHeight = 0;
            // Nested as tables, then rows, then cells; each cell pairs its text with its colour,
            // its alignment and its own measured width.
            List<List<List<KeyValuePair<string, (Color, HorizontalAlignment, int)>>>> DRADATOTable = new();
            for (int i = 0; i < Table.Count; i++) {
                var dt = Table[i];
                List<List<KeyValuePair<string, (Color, HorizontalAlignment, int)>>> tableRows = new();
                var columnColor = Color.Black;
                // Tables named "Vertical Profiles" or "Horizontal Profiles" tint Name cells red or
                // orange, and other named tables use black. Unnamed tables pick from the palette
                // by their position in the list, so an unnamed table at index 8 or later throws
                // ArgumentOutOfRangeException.
                if (!string.IsNullOrEmpty(dt.TableName)) {
                    switch (dt.TableName) {
                        case "Vertical Profiles":
                            columnColor = Color.Red;
                            break;
                        case "Horizontal Profiles":
                            columnColor = Color.Orange;
                            break;
                    }
                }else {
                    List<string> colors = new() { "#BA5156", "#E5CB7C", "#7693c3", "#26B699", "#9C855F","#39747b","#9dbe86","#8a81a3" };
                    columnColor = ColorTranslator.FromHtml(colors[i]);
                }
                for (int j = 0; j < dt.Rows.Count; j++) {
                    DataRow dr = dt.Rows[j];
                    var row = new List<KeyValuePair<string, (Color, HorizontalAlignment, int)>>();
                    for (int k = 0; k < dt.Columns.Count; k++) {
                        DataColumn dc = dt.Columns[k];
                        var header = dc.ColumnName;

                        var cellText = dr[header].ToString();
                        // Only the size of the returned rectangle matters here; negative extents
                        // are made positive below.
                        var size = args.Display.Measure2dText(cellText, new Point2d(000, 000), false, 0, textHeight, fontFace);
                        var textWidth = Math.Abs(size.Width);
                        var cellTextHeight = Math.Abs(size.Height);
                        // Widths are seeded from the first row of any table; later rows and tables
                        // reuse the same column slots by position.
                        if (columnsMain.Count == k) { columnsMain.Add(textWidth); } else {
                            // A column slot grows to its widest cell across all rows of all
                            // tables.
                            if (columnsMain[k] < textWidth)
                                columnsMain[k] = textWidth;
                        }
                        // One shared row height, the tallest cell seen, is used for every row.
                        if (maxRowHeight < cellTextHeight) maxRowHeight = cellTextHeight;

                        (Color, HorizontalAlignment, int) data = (Color.White, HorizontalAlignment.Left, textWidth);
                        // ID and Value cells are right-aligned, Name takes the table colour, Units
                        // is gray, and every other column is white and left-aligned.
                        if (header == "ID") data.Item2 = HorizontalAlignment.Right;
                        else if (header == "Name") data.Item1 = columnColor;
                        else if (header == "Value") data.Item2 = HorizontalAlignment.Right;
                        else if (header == "Units") data.Item1 = Color.Gray;
                        row.Add(new KeyValuePair<string, (Color, HorizontalAlignment, int)>(cellText, data));
                    }
                    tableRows.Add(row);
                }
                DRADATOTable.Add(tableRows);
            }

            //NOTE: amount of columns out of df
            var rowLengths = DRADATOTable.SelectMany(r => r.Select(mr => mr.Count)).Distinct().ToList();
           // Every row in every table must have the same cell count. For example, tables with 4
           // and 3 columns give lengths {4, 3} and throw.
           if (rowLengths.Count() > 1) { throw new Exception("Что-то не то с количеством элементов в таблице"); }


            //NOTE: start coords
            int gabx = 15;
            // The overlay starts 30 px from the top and 15 px from the left; bottomBand adds 7 px
            // of padding.
            int gaby = 30;
            int sizeTotalW = 0;
            int sizeTotalH = 0;
            int rowY = gaby;
            int bottomBand = 7;
            rowY += RowOffset;

            //NOTE: text handling stuff
            var totalWidth = columnsMain.Sum() + (ColumnsOffset * (columnsMain.Count - 1));
            var title = "ЭЛЕМЕНТЫ ПОДСИСТЕМЫ";
            var titleSize = (int)Math.Round(textHeight * 1.2);
            var titlePoint = new Point2d(gabx,rowY);
            var bboxTitle = args.Display.Measure2dText(title, titlePoint, false, 0, titleSize, fontFace);
            // The shorter title is used when the long one is wider than the table, but titleHeight
            // still comes from measuring the long title.
            if (bboxTitle.Width > totalWidth) {
                title = "ПОДСИСТЕМА";
            }
            var textData = new List<(string, Color, Point2d, int)>() { (title,Color.White, titlePoint,titleSize) };
            var titleHeight = Math.Abs(bboxTitle.Height);
            // With RowOffset 5 and titleHeight 14, the title sits at y 35 and the first row at 35
            // + 14 + 5 + 7 = 61.
            rowY += titleHeight;
            rowY += RowOffset;
            rowY += bottomBand;

            // The overlay width is summed only from the first row of the first table that has
            // rows.
            var firstRows = DRADATOTable.FirstOrDefault(t => t.Count > 0);
            for (int tableIndex = 0; tableIndex < DRADATOTable.Count; tableIndex++) {
                var tableRows = DRADATOTable[tableIndex];
                for (int rowIndex = 0; rowIndex < tableRows.Count; rowIndex++) {
                    var tableRow = tableRows[rowIndex];
                    for (int x = gabx, i = 0; i < tableRow.Count; i++) {
                        var cellText = tableRow[i].Key;
                        var cellColor = tableRow[i].Value.Item1;
                        var cellTextWidth = tableRow[i].Value.Item3;
                        var columnWidth = columnsMain[i];
                        var xOffset = 0;
                        // Right-aligned text is shifted by its spare space: a 60 px column holding
                        // a 25 px cell moves it 35 px right.
                        if (tableRow[i].Value.Item2 == HorizontalAlignment.Right) { xOffset = columnsMain[i] - cellTextWidth; }
                        textData.Add((cellText, cellColor, new Point2d(x + xOffset, rowY), textHeight));
                        x += columnsMain[i] + ColumnsOffset;
                        if (tableRows == firstRows && rowIndex == 0) {
                            sizeTotalW += columnWidth;
                            // No gap is added after the last column, so sizeTotalW equals
                            // totalWidth.
                            if (i != tableRow.Count - 1) { sizeTotalW += ColumnsOffset; }
                        }
                    }
                    rowY += maxRowHeight + RowOffset;
                    sizeTotalH += maxRowHeight;
                    if (rowIndex != tableRows.Count - 1)
                        sizeTotalH += RowOffset;
                }
                // A blank row-height gap separates consecutive tables; after the last table this
                // only moves rowY.
                rowY += maxRowHeight + RowOffset;
                if (tableIndex != DRADATOTable.Count - 1)
                    sizeTotalH += maxRowHeight + RowOffset * 2;
            }
            // The header band covers the title height plus RowOffset above and below it, and spans
            // the table width plus left and right padding.
            args.Display.Draw2dRectangle(new Rectangle(0, gaby, gabx + sizeTotalW + bottomBand, RowOffset + titleHeight + RowOffset), Color.Black, 0, headerBackColor);
            // The body rectangle starts directly under the header and adds twice bottomBand and
            // twice RowOffset to the rows' total height.
            args.Display.Draw2dRectangle(new Rectangle(0, gaby + RowOffset + titleHeight + RowOffset, gabx + sizeTotalW + bottomBand, sizeTotalH + (bottomBand * 2) + RowOffset * 2), Color.Black, 0, bodyBackColor);
            // Text is drawn after both rectangles so it appears on top of them.
            textData.ForEach(t => args.Display.Draw2dText(t.Item1, t.Item2, t.Item3, false, t.Item4, fontFace));
        }
    }
    public override void DrawViewportMeshes(IGH_PreviewArgs args) { base.DrawViewportMeshes(args); }
    #endregion
    #region idGenerator
    public override Guid ComponentGuid => new Guid("904A90D4-5AC2-4F0F-B40D-406A542D7012");
    #endregion
}
