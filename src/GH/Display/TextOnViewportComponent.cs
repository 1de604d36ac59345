/*
 * A Grasshopper preview component that draws a JSON list of data tables as a 2D table overlay in
 * the viewport. SolveInstance parses the Text input into DataTables, drops fixed columns (plus
 * Name in compact mode), and stores the tables and offsets in properties. DrawViewportWires reads
 * those properties on each redraw. It measures every cell to get column widths and one shared row
 * height, gives each cell a colour and alignment, and stacks the tables under a title. Two
 * translucent rectangles are drawn before the text. A null Table leaves only the base preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;

using Newtonsoft.Json;

using Rhino.Geometry;

namespace EvroNo.GH.Display
{
    public class TextOnViewportComponent : GH_Component
    {
        /// <summary>
        /// Written by SolveInstance and read on every redraw. Null means there is nothing to draw.
        /// </summary>
        public List<DataTable> Table { get; set; }
        /// <summary>
        /// ColumnsOffset is the pixel gap between columns. RowOffset is the vertical gap used
        /// between rows, around the title and between tables.
        /// </summary>
        public int ColumnsOffset { get; set; }
        public int RowOffset { get; set; }

        public TextOnViewportComponent() : base("TextOnViewport", "TextOnVP",
            "Выводит информацию о подсистеме во Вьюперт в виде таблицы.",
            "EvroNo", "Display")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("ColumnOffset", "cO", "", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("RowOffset", "rO", "", GH_ParamAccess.item, 5);
            pManager.AddBooleanParameter("Compact", "C", "", GH_ParamAccess.item);
            // Only Compact is optional. The offsets fall back to their defaults of 10 and 5, and
            // Text must be supplied.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jsonInfo = string.Empty;
            // Missing or empty text clears Table, so the next redraw shows no table.
            if (!DA.GetData(0, ref jsonInfo) || jsonInfo == string.Empty || jsonInfo == null) 
            {
                Table = null;
                return;
            }
            // These local values match the input defaults and are kept if a GetData call fails.
            int colOffset = 10;
            int rowOffset = 5;
            bool isCompact = false;
            DA.GetData(1, ref colOffset);
            DA.GetData(2, ref rowOffset);
            DA.GetData(3, ref isCompact);

            ColumnsOffset = colOffset;
            RowOffset = rowOffset;

            // Each list element becomes a DataTable whose columns come from the row objects'
            // properties.
            List<DataTable> tables = JsonConvert.DeserializeObject<List<DataTable>>(jsonInfo);
            // DataColumnCollection.Remove throws ArgumentException for an absent column. Every
            // table must therefore contain No, Article, FullName, PackValue and PackUnits, and
            // also Name when Compact is set.
            tables.ForEach(dt => dt.Columns.Remove("No"));
            tables.ForEach(dt => dt.Columns.Remove("Article"));
            tables.ForEach(dt => dt.Columns.Remove("FullName"));
            tables.ForEach(dt => dt.Columns.Remove("PackValue"));
            tables.ForEach(dt => dt.Columns.Remove("PackUnits"));
            if (isCompact)
            {
                // Compact mode also drops Name, the only column that carries the table colour.
                tables.ForEach(dt => dt.Columns.Remove("Name"));
            }
            Table = tables;
        }

        protected override Bitmap Icon => null;

        public override BoundingBox ClippingBox => new BoundingBox();
        public override bool IsPreviewCapable => true;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            string fontFace = "Arial";
            if (Table == null)
            {

                base.DrawViewportWires(args);
                return;
            }
            // Text is 12 pixels high. Cell backgrounds use alpha 100 and the header uses alpha
            // 210, both over black.
            int textHeight = 12;
            Color cellcolor = Color.FromArgb(100, 0, 0, 0);
            Color headerColor = Color.FromArgb(210, 0, 0, 0);

            List<int> columnWidth = new List<int>();
            int maxRowHeight = 0;
            // The nesting runs tables, then rows, then cells. Each cell holds its text together
            // with its colour, alignment and measured pixel width.
            List<List<List<KeyValuePair<string, (Color textColor, HorizontalAlignment textAlign, int width)>>>> data = new List<List<List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>>>>();
            for (int t = 0; t < Table.Count; t++)
            {
                DataTable dataTable = Table[t];

                List<List<KeyValuePair<string, (Color textColor, HorizontalAlignment textAlign, int width)>>> table = new List<List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>>>();

                Color tableColor = Color.Black;
                // Named tables are coloured by name, and any other name stays black. Unnamed
                // tables take a colour from the palette below.
                if (!string.IsNullOrEmpty(dataTable.TableName))
                {
                    switch (dataTable.TableName)
                    {
                        case "Vertical Profiles":
                            tableColor = Color.Red;
                            break;
                        case "Horizontal Profiles":
                            tableColor = Color.Orange; 
                            break;
                    }
                }
                else
                {
                    // Eight colours are listed; from the ninth unnamed table on they repeat.
                    List<string> colors = new List<string> { "#BA5156", "#E5CB7C", "#7693c3", "#26B699", "#9C855F", "#39747b", "#9dbe86", "#8a81a3" };
                    // The index t counts all tables, named ones included. The third table
                    // therefore uses colors[2] even when the first two are named.
                    tableColor = ColorTranslator.FromHtml(colors[t % colors.Count]);
                }

                //кол-во строк в таблице
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow row = dataTable.Rows[i];

                    List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>> tableRow = new List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>>();
                    //кол-во столбцов в строке
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        string column = dataTable.Columns[j].ColumnName;
                        string cellElement = row[column].ToString();

                        //размер строки в пространстве
                        Rectangle cellSize = args.Display.Measure2dText(cellElement, new Point2d(0, 0), false, 0, textHeight, fontFace);
                        // Sizes are taken as absolute values before they feed the width and height
                        // maxima.
                        int absCellWidth = Math.Abs(cellSize.Width);
                        int absCellHeigh = Math.Abs(cellSize.Height);



                        // осуществляю проверку длины наибольшего элемента из столбца для последующего использования в качестве смещения элементов
                        if (t == 0 && i == 0)
                        {
                            // Column entries are created only from the first row of the first
                            // table. Every later cell only widens the entry at its own index j.
                            columnWidth.Add(absCellWidth);
                        }
                        else
                        {
                            if (columnWidth[j] < absCellWidth)
                            {
                                columnWidth[j] = absCellWidth;
                            }
                        }
                        //осуществляю проверку высоты наибольшего элемента из таблицы для последующего использования в качестве смещения элементов
                        if (maxRowHeight < absCellHeigh)
                        {
                            maxRowHeight = absCellHeigh;
                        }

                        (Color textColor, HorizontalAlignment textAlign, int width) cellStyle = (Color.White, HorizontalAlignment.Left, absCellWidth);
                        if (column == "ID")
                        {
                            cellStyle.textAlign = HorizontalAlignment.Center;
                        }
                        else if (column == "Name")
                        {
                            cellStyle.textColor = tableColor;
                        }
                        else if (column == "Value")
                        {
                            cellStyle.textAlign = HorizontalAlignment.Center;
                        }
                        else if (column == "Units")
                        {
                            cellStyle.textColor = Color.Gray;
                        }

                        KeyValuePair<string, (Color textColor, HorizontalAlignment textAlign, int width)> cellInfo = new KeyValuePair<string, (Color textColor, HorizontalAlignment textAlign, int width)>(
                            cellElement,
                            cellStyle);

                        tableRow.Add(cellInfo);
                    }
                    table.Add(tableRow);
                }
                data.Add(table);
            }
            // All rows in all tables must have one column count, or the draw throws; with no
            // tables only the header and the empty body are drawn.
            if (data.SelectMany(r => r.Select(mr => mr.Count)).Distinct().ToList().Count > 1)
            {
                throw new Exception("Что-то не то с количеством элементов в таблице");
            }

            // Размеры и смещения
            int xOffset = 15;
            int yOffset = 30;

            int cellGroupWidth = 0;
            int cellGroupHeight = 0;
            int cYOffest = yOffset;

            int rowOffset = 7;

            cYOffest += RowOffset;
            //Ширина столбцов, сравнивается с шириной заголовка
            int totalColumnsWidth = columnWidth.Sum() + ColumnsOffset * (columnWidth.Count - 1);


            //Заголовок
            string title = "ЭЛЕМЕНТЫ ПОДСИСТЕМЫ";
            int titleHeight = (int)Math.Round(textHeight * 1.2);
            Point2d titlePoint = new Point2d(xOffset, cYOffest);
            Rectangle titleSize = args.Display.Measure2dText(title, titlePoint, false, 0, titleHeight, fontFace);

            // If the long title measures wider than the columns, the short title replaces it. The
            // short title is not re-measured.
            if (titleSize.Width > totalColumnsWidth)
            {
                title = "ПОДСИСТЕМА";
            }

            List<(string text, Color color, Point2d point, int textSize)> tableElements = new List<(string text, Color color, Point2d point, int textSize)>()
            {
                (title, Color.White, titlePoint, titleHeight)
            };

            int titleHeightOffset = Math.Abs(titleSize.Height);
            // The first data row starts below the measured title height, then RowOffset, then the
            // fixed 7 pixels.
            cYOffest += titleHeightOffset;

            cYOffest += RowOffset;
            cYOffest += rowOffset;

            //Выводим в виде строк построчно
            for (int d = 0; d < data.Count; d++)
            {
                List<List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>>> table = data[d];

                for (int ri = 0; ri < table.Count; ri++)
                {
                    List<KeyValuePair<string, (Color color, HorizontalAlignment alignment, int width)>> tableRow = table[ri];

                    int colXOffset = xOffset;

                    for (int ti = 0; ti < tableRow.Count; ti++)
                    {
                        string cellValue = tableRow[ti].Key;
                        Color cellColor = tableRow[ti].Value.color;
                        int cellRealSize = tableRow[ti].Value.width;
                        int columnSize = columnWidth[ti];
                        int widthOffset = 0;

                        // Centred cells shift right by the whole gap between column width and cell
                        // width. A 20-pixel cell in a 60-pixel column moves 40 pixels.
                        if (tableRow[ti].Value.alignment == HorizontalAlignment.Center)
                        {
                            widthOffset = columnWidth[ti] - cellRealSize;
                        }
                        tableElements.Add((cellValue, cellColor, new Point2d(colXOffset + widthOffset, cYOffest), textHeight));

                        colXOffset += columnWidth[ti] + ColumnsOffset;
                        // The group width is summed only on the first row of the first table:
                        // column widths plus the gaps between them, the same total as
                        // totalColumnsWidth.
                        if (d == 0 && ri == 0)
                        {
                            cellGroupWidth += columnSize;

                            if (ti != tableRow.Count - 1)
                            {
                                cellGroupWidth += ColumnsOffset;
                            }
                        }
                    }
                    // Each row moves the cursor down by maxRowHeight + RowOffset. cellGroupHeight
                    // counts the gaps only between rows.
                    cYOffest += maxRowHeight + RowOffset;
                    cellGroupHeight += maxRowHeight;
                    if (ri != table.Count - 1)
                    {
                        cellGroupHeight += RowOffset;
                    }

                }
                // Each table adds an empty row-height gap after itself. The background height
                // includes that gap, with a doubled RowOffset, only between tables. For example,
                // two tables of 2 rows at height 12 with RowOffset 5 give 29 + 22 + 29 = 80.
                cYOffest += maxRowHeight + RowOffset;
                if (d != data.Count - 1)
                {
                    cellGroupHeight += maxRowHeight + (RowOffset * 2);
                }
            }
            int rowOffsetTotal = RowOffset * 2;

            //Отрисовка
            args.Display.Draw2dRectangle(new Rectangle(0, yOffset, xOffset + cellGroupWidth + rowOffset, RowOffset + titleHeightOffset + RowOffset), Color.Black, 0, headerColor);
            // The body rectangle starts right under the header. Its height adds 14 pixels of fixed
            // padding and 2 × RowOffset to the group height.
            args.Display.Draw2dRectangle(new Rectangle(0, yOffset + RowOffset + titleHeightOffset + RowOffset, xOffset + cellGroupWidth + rowOffset, cellGroupHeight + (rowOffset * 2) + rowOffsetTotal), Color.Black, 0, cellcolor);

            // Text is drawn after both rectangles so it sits on top of them: the title first, then
            // cells in row order.
            tableElements.ForEach(t => args.Display.Draw2dText(t.text, t.color, t.point, false, t.textSize, fontFace));
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
        }

        /// <summary>
        /// Grasshopper finds this component in saved definitions by this fixed guid, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("904A90D4-5AC2-4F0F-B40D-406A542D7012");
    }
}
