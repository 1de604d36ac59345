/*
 * Shows rows of JSON table data as text in the top-left corner of Rhino viewports. SolveInstance
 * turns the text input into a list of DataTables, drops a fixed set of columns, and drops the Name
 * column too in compact mode. It stores the result in Table along with the column gap, and
 * DrawViewportWires reads both on each redraw. Drawing turns every table into rows of text and
 * color pairs and measures one width per column across all tables, so columns line up between
 * tables, then writes each cell from left to right. When Table is null, only the base preview is
 * drawn.
 */
using Grasshopper.Kernel;

using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using Newtonsoft.Json;
using System.Linq;

namespace EvroNo.Grasshopper.Display
{
        public class TextOnViewport : GH_Component
    {
        /// <summary>
        /// Tables from the last solve, read by every redraw; null when the text input was missing
        /// or empty.
        /// </summary>
        public List<DataTable> Table { get; set; }
        /// <summary>
        /// Extra pixels added after each column's measured width; set from the Offset input on
        /// every solve.
        /// </summary>
        public int ColumnsOffset { get; set; }

        public TextOnViewport() : base("TextOnViewport", "Nickname", "Description", "EvroNo", "Display")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Offset", "O", "", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Compact", "C", "", GH_ParamAccess.item);

            // Only the third input, Compact, may be left unconnected; it then stays false.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string tableStr = string.Empty;

            // Clearing Table here stops the viewport from drawing old tables after the input is
            // removed or emptied.
            if (!DA.GetData(0, ref tableStr) || tableStr == string.Empty || tableStr == null)
            {
                this.Table = null;
                return;
            }

            int offset = 10;

            DA.GetData(1, ref offset);

            bool compact = false;
            DA.GetData(2, ref compact);

            ColumnsOffset = offset;

            // Newtonsoft reads the JSON as an array of tables, each holding its rows; this local
            // shadows the property until it is stored at the end.
            List<DataTable> Table = JsonConvert.DeserializeObject<List<DataTable>>(tableStr);

            // These columns are removed from every table before display; Compact also removes
            // Name, which leaves fewer cells per row.
            Table.ForEach(dt => dt.Columns.Remove("No"));
            Table.ForEach(dt => dt.Columns.Remove("Article"));
            Table.ForEach(dt => dt.Columns.Remove("FullName"));
            Table.ForEach(dt => dt.Columns.Remove("PackValue"));
            Table.ForEach(dt => dt.Columns.Remove("PackUnits"));

            if (compact)
            {
                Table.ForEach(dt => dt.Columns.Remove("Name"));
            }

            this.Table = Table;
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override BoundingBox ClippingBox => default(BoundingBox);

        public override bool IsPreviewCapable => true;
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            string fontFace = "Roboto";
            
            if (Table == null)
            {
                base.DrawViewportWires(args);
            }
            else
            {
                // The y coordinate of the current row: each row moves it down 15 px, and each
                // table adds another 15 px gap.
                int rowY = 35;
                int lineHeight = 12;
                
                Color backgroundColor = Color.FromArgb(50, 255, 255, 255);

                // A 300 by 1000 px white rectangle at alpha 50 sits behind the text in screen
                // coordinates; it is drawn before the text so it stays underneath.
                args.Display.Draw2dRectangle(new Rectangle(0, 0, 300, 1000), Color.Black, 0, backgroundColor);

                List<List<List<KeyValuePair<string, Color>>>> listOfTables = new List<List<List<KeyValuePair<string, Color>>>>();

                foreach (DataTable tableDT in Table)
                {
                    List<List<KeyValuePair<string, Color>>> table = new List<List<KeyValuePair<string, Color>>>();

                    Color tableColor = Color.Black;

                    // The table name sets the color of its Name cells only: red for vertical
                    // profiles, orange for horizontal ones, black otherwise; every other cell is
                    // black.
                    switch (tableDT.TableName)
                    {
                        case "Vertical Profiles":
                            tableColor = Color.Red;
                            break;
                        case "Horizontal Profiles":
                            tableColor = Color.Orange;
                            break;
                        default:
                            break;
                    }

                    foreach (DataRow row in tableDT.Rows)
                    {
                        List<KeyValuePair<string, Color>> tableRow = new List<KeyValuePair<string, Color>>();

                        foreach (DataColumn column in tableDT.Columns)
                        {
                            var columnStr = column.ColumnName;
                            if (columnStr == "Name")
                            {
                                tableRow.Add(new KeyValuePair<string, Color>(row[column.ColumnName].ToString(), tableColor));
                            }
                            else
                                tableRow.Add(new KeyValuePair<string, Color>(row[column.ColumnName].ToString(), Color.Black));
                        }

                        table.Add(tableRow);
                    }
                
                    listOfTables.Add(table);
                }

                // Collects the distinct cell counts of all rows of all tables; columns are aligned
                // by position, so every row must have the same count or drawing stops with an
                // exception.
                List<int> rowInTablesCounts = listOfTables.SelectMany(r => r.Select(mr => mr.Count)).Distinct().ToList();

                if (rowInTablesCounts.Count() > 1)
                {
                    throw new Exception("Что-то не то с количеством элементов в таблице");
                }

                // With no rows at all the list is empty and the count is 0, so no widths are
                // measured and only the rectangle is drawn.
                int columnsCount = rowInTablesCounts.FirstOrDefault();

                List<int> columnsWidths = new List<int>();

                // A 1 by 1 bitmap only supplies a Graphics object for measuring text in the same
                // font face and pixel size used to draw it.
                using (Bitmap bitmap = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Font font = new Font(fontFace, lineHeight, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    for (int iC = 0; iC < columnsCount; iC++)
                    {
                        // For column iC, the cell with the most characters in any row of any table
                        // is measured; First cannot fail here, because a nonzero count means at
                        // least one row exists.
                        string biggestTextInOnePlace = listOfTables.SelectMany(r => r.Select(rm => rm[iC].Key)).OrderByDescending(t => t.Length).First();
                        SizeF size = g.MeasureString(biggestTextInOnePlace, font);
                        columnsWidths.Add((int)Math.Round(size.Width));
                    }
                }

                foreach (var listTable in listOfTables)
                {
                    foreach (var tableRow in listTable)
                    {
                        // Each row starts 15 px from the left; for example, widths 40 and 60 with
                        // offset 10 place three cells at x = 15, 65 and 135.
                        int x = 15;
                        for (int iC = 0; iC < tableRow.Count; iC++)
                        {
                            string value = tableRow[iC].Key;
                            Color color = tableRow[iC].Value;

                            args.Display.Draw2dText(value, color, new Point2d(x, rowY), false, lineHeight, fontFace);
                            x += columnsWidths[iC] + ColumnsOffset;
                        }
                        // Rows step 15 px with a 12 px font, so a first table with two rows uses y
                        // = 35 and 50, and the next table starts at 80.
                        rowY += 15;
                    }
                    rowY += 15;
                }
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);
        }

        public override Guid ComponentGuid => new Guid("904A90D4-5AC2-4F0F-B40D-406A542D7012");
    }
}
