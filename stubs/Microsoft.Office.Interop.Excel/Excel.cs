// Stand-in for Microsoft.Office.Interop.Excel, which is not served here and needs Excel itself:
// only the members that MainWindow.xaml.cs calls, reading and writing .xlsx files through ClosedXML.
using ClosedXML.Excel;
using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The kinds of cells that Range.SpecialCells finds
    /// </summary>
    public enum XlCellType
    {
        xlCellTypeLastCell = 11
    }

    /// <summary>
    /// Holds Application's member of its own name, which C# forbids in Application itself
    /// </summary>
    public class _Application
    {
        public Application Application
        {
            get { return (Application)this; }
        }
    }

    /// <summary>
    /// The application: its open workbooks; no process to end
    /// </summary>
    public class Application : _Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, where it closes the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    /// <summary>
    /// Opens and makes workbooks
    /// </summary>
    public class Workbooks
    {
        public Workbook Open(String fileName)
        {
            return new Workbook(new XLWorkbook(fileName));
        }

        public Workbook Add()
        {
            XLWorkbook book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            return new Workbook(book);
        }
    }

    /// <summary>
    /// A workbook and its sheets
    /// </summary>
    public class Workbook
    {
        readonly XLWorkbook book;

        public Workbook(XLWorkbook book)
        {
            this.book = book;
        }

        public Sheets Worksheets
        {
            get { return new Sheets(book); }
        }

        /// <summary>Closes the book without saving: the program never asks to save here.</summary>
        public void Close(Boolean saveChanges = false)
        {
            // saveChanges is ignored in this stub, unlike Excel, which saves the workbook when it
            // is true.
            book.Dispose();
        }
    }

    /// <summary>
    /// A workbook's sheets, counted from 1
    /// </summary>
    public class Sheets
    {
        readonly XLWorkbook book;

        public Sheets(XLWorkbook book)
        {
            this.book = book;
        }

        public Object this[int index]
        {
            get { return new Worksheet(book.Worksheet(index)); }
        }
    }

    /// <summary>
    /// A sheet: its cells, ranges of them, and saving the book that holds it
    /// </summary>
    public class Worksheet
    {
        readonly IXLWorksheet sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range Cells
        {
            get { return new Range(sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber)); }
        }

        public Range Range
        {
            get { return Cells; }
        }

        public void SaveAs(String fileName)
        {
            sheet.Workbook.SaveAs(fileName);
        }
    }

    /// <summary>
    /// A block of cells; Value is that of its first cell, as Excel gives it
    /// </summary>
    public class Range
    {
        readonly IXLRange range;

        public Range(IXLRange range)
        {
            this.range = range;
        }

        public int Row
        {
            get { return range.RangeAddress.FirstAddress.RowNumber; }
        }

        public int Column
        {
            get { return range.RangeAddress.FirstAddress.ColumnNumber; }
        }

        /// <summary>The cell at row and column, counted from 1 within this range</summary>
        public Range this[int row, int column]
        {
            get { return new Range(range.Cell(row, column).AsRange()); }
        }

        /// <summary>The range from the first cell of cell1 to the last cell of cell2</summary>
        public Range this[Range cell1, Range cell2]
        {
            get { return new Range(range.Worksheet.Range(cell1.range.FirstCell().Address, cell2.range.LastCell().Address)); }
        }

        /// <summary>The last cell of the sheet's used area (A1 on an empty sheet)</summary>
        public Range SpecialCells(XlCellType type, Object value)
        {
            IXLRange used = range.Worksheet.RangeUsed();
            return new Range((used == null ? range.Worksheet.Cell(1, 1) : used.LastCell()).AsRange());
        }

        public Object Value
        {
            get
            {
                // Only the first cell is read, unlike Excel, which gives a two-dimensional array
                // for a range of several cells.
                XLCellValue value = range.FirstCell().Value;
                switch (value.Type)
                {
                    case XLDataType.Blank:
                        return null;
                    case XLDataType.Number:
                        return value.GetNumber();
                    case XLDataType.Boolean:
                        return value.GetBoolean();
                    case XLDataType.DateTime:
                        return value.GetDateTime();
                    default:
                        return value.ToString();
                }
            }
            set { range.Value = XLCellValue.FromObject(value); }
        }
    }
}
