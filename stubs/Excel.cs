// Stand-in for Microsoft Excel and its automation library (Microsoft.Office.Interop.Excel), which
// need Excel itself. It holds the members that the renderers call, in the shapes they call them,
// and does the work on real .xlsx files through ClosedXML: a workbook is read into memory when it
// is opened, so the file is not locked, and is written only by SaveCopyAs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPasteType
    {
        xlPasteAll = -4104
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone = -4142
    }

    public class _Application
    {
        /// <summary>The range that Range.Copy put on the clipboard, for Range.PasteSpecial.</summary>
        internal Range Clipboard;

        public _Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>The workbook opened last that is still open.</summary>
        public Workbook ActiveWorkbook
        {
            get { return Workbooks.OpenBooks.LastOrDefault(); }
        }
    }

    public class Application : _Application
    {
    }

    public class Workbooks
    {
        internal readonly List<Workbook> OpenBooks = new List<Workbook>();
        private readonly _Application application;

        internal Workbooks(_Application application)
        {
            this.application = application;
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            Workbook workbook = new Workbook(application, Path.GetFullPath(Filename));
            OpenBooks.Add(workbook);
            return workbook;
        }
    }

    public interface _Workbook
    {
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public class Workbook : _Workbook
    {
        internal readonly _Application Application;
        internal readonly XLWorkbook Book;
        internal IXLWorksheet Active;

        internal Workbook(_Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            Book = new XLWorkbook(new MemoryStream(File.ReadAllBytes(fullName)));
            Active = Book.Worksheet(1);
            Worksheets = new Sheets(this);
        }

        public string FullName { get; private set; }

        public Sheets Worksheets { get; private set; }

        public Sheets Sheets
        {
            get { return Worksheets; }
        }

        public object ActiveSheet
        {
            get { return new Worksheet(this, Active); }
        }

        /// <summary>Writes the workbook as it is now; the open workbook keeps its own name.</summary>
        public void SaveCopyAs(object Filename)
        {
            Book.SaveAs((string)Filename);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Application.Workbooks.OpenBooks.Remove(this);
            Book.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count
        {
            get { return workbook.Book.Worksheets.Count; }
        }

        /// <summary>A sheet by name or by 1-based position; a missing one throws.</summary>
        public object this[object Index]
        {
            get
            {
                IXLWorksheet sheet = Index is string name ? workbook.Book.Worksheet(name) : workbook.Book.Worksheet(Convert.ToInt32(Index));
                return new Worksheet(workbook, sheet);
            }
        }

        /// <summary>Adds a sheet named SheetN after the given sheet, or before the active one, and activates it.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int position = After is Worksheet after ? after.Sheet.Position + 1 : workbook.Active.Position;
            int n = 1;
            while (workbook.Book.Worksheets.Contains("Sheet" + n))
            {
                n++;
            }
            workbook.Active = workbook.Book.Worksheets.Add("Sheet" + n, position);
            return new Worksheet(workbook, workbook.Active);
        }

        public IEnumerator GetEnumerator()
        {
            return workbook.Book.Worksheets.Select(s => new Worksheet(workbook, s)).ToList().GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Workbook;
        internal readonly IXLWorksheet Sheet;

        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
        }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber); }
        }

        /// <summary>The rectangle from the first to the last cell that holds a value (A1 on an empty sheet).</summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = Sheet.RangeUsed();
                if (used == null)
                {
                    return new Range(this, 1, 1, 1, 1);
                }
                return new Range(this, used.RangeAddress.FirstAddress.RowNumber, used.RangeAddress.FirstAddress.ColumnNumber,
                    used.RangeAddress.LastAddress.RowNumber, used.RangeAddress.LastAddress.ColumnNumber);
            }
        }

        public void Activate()
        {
            Workbook.Active = Sheet;
        }

        public void Select(object Replace = null)
        {
        }
    }

    /// <summary>
    /// A rectangle of a sheet, by address. Enumerating it walks its cells row by row over the
    /// addresses it had when the walk started, so writes during the walk are safe.
    /// </summary>
    public class Range : IEnumerable
    {
        private readonly Worksheet worksheet;
        private readonly int top;
        private readonly int left;
        private readonly int bottom;
        private readonly int right;

        internal Range(Worksheet worksheet, int top, int left, int bottom, int right)
        {
            this.worksheet = worksheet;
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
        }

        internal IXLRange XL
        {
            get { return worksheet.Sheet.Range(top, left, bottom, right); }
        }

        internal IXLCell FirstCell
        {
            get { return worksheet.Sheet.Cell(top, left); }
        }

        public int Row
        {
            get { return top; }
        }

        public int Column
        {
            get { return left; }
        }

        public Range Cells
        {
            get { return this; }
        }

        /// <summary>The cell at a 1-based row and column relative to the top-left cell.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = top + Convert.ToInt32(RowIndex) - 1;
                int column = left + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(worksheet, row, column, row, column);
            }
        }

        public Range EntireRow
        {
            get { return new Range(worksheet, top, 1, bottom, XLHelper.MaxColumnNumber); }
        }

        public Range EntireColumn
        {
            get { return new Range(worksheet, 1, left, XLHelper.MaxRowNumber, right); }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(this); }
        }

        /// <summary>The top-left cell's value (null, double, string or bool); a write fills every cell.</summary>
        public object Value2
        {
            get
            {
                XLCellValue value = FirstCell.Value;
                switch (value.Type)
                {
                    case XLDataType.Blank:
                        return null;
                    case XLDataType.Boolean:
                        return value.GetBoolean();
                    case XLDataType.Text:
                        return value.GetText();
                    default:
                        return value.IsUnifiedNumber ? value.GetUnifiedNumber() : value.ToString();
                }
            }
            set
            {
                if (value == null)
                {
                    XL.Value = Blank.Value;
                }
                else if (value is string text)
                {
                    XL.Value = text;
                }
                else
                {
                    XL.Value = Convert.ToDouble(value);
                }
            }
        }

        /// <summary>Fits the widths of the range's columns to their contents.</summary>
        public object AutoFit()
        {
            worksheet.Sheet.Columns(left, right).AdjustToContents();
            return true;
        }

        public object Copy(object Destination = null)
        {
            worksheet.Workbook.Application.Clipboard = this;
            return true;
        }

        /// <summary>Pastes what Copy took, values, formats and links, with its top-left cell here.</summary>
        public object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll,
            XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null)
        {
            worksheet.Workbook.Application.Clipboard.XL.CopyTo(FirstCell);
            return true;
        }

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int rows = Convert.ToInt32(RowOffset ?? 0);
            int columns = Convert.ToInt32(ColumnOffset ?? 0);
            return new Range(worksheet, top + rows, left + columns, bottom + rows, right + columns);
        }

        /// <summary>Deletes the cells and moves the ones below up; entire rows move the rows below.</summary>
        public object Delete(object Shift = null)
        {
            XL.Delete(XLShiftDeletedCells.ShiftCellsUp);
            return true;
        }

        public object Select()
        {
            return true;
        }

        public string get_Address()
        {
            return FirstCell.Address.ToStringFixed();
        }

        public IEnumerator GetEnumerator()
        {
            for (int row = top; row <= bottom; row++)
            {
                for (int column = left; column <= right; column++)
                {
                    yield return new Range(worksheet, row, column, row, column);
                }
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Bold
        {
            set { range.XL.Style.Font.Bold = Convert.ToBoolean(value); }
        }
    }

    public class Hyperlinks
    {
        private readonly Range range;

        internal Hyperlinks(Range range)
        {
            this.range = range;
        }

        public int Count
        {
            get { return range.FirstCell.HasHyperlink ? 1 : 0; }
        }

        public Hyperlink this[object Index]
        {
            get { return new Hyperlink { SubAddress = range.FirstCell.GetHyperlink().InternalAddress }; }
        }

        /// <summary>Links the anchor's cell to a place in the workbook and shows TextToDisplay in it.</summary>
        public object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            Range anchor = (Range)Anchor;
            anchor.FirstCell.SetHyperlink(new XLHyperlink((string)SubAddress, (string)ScreenTip));
            if (TextToDisplay != null)
            {
                anchor.Value2 = TextToDisplay;
            }
            return true;
        }
    }

    public class Hyperlink
    {
        public string SubAddress { get; set; }
    }
}
