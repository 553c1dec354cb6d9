// Stand-in for Syncfusion XlsIO, which the package registry here does not serve. It holds only the
// members that Converter.cs calls and hands the workbook to ClosedXML, which writes a real .xlsx.
// Rows, columns and cells are indexed from 0, starting at row 1 and column A. A value is text:
// String.Empty for an empty cell, and numeric text is stored as a number ("NaN" stays text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2007
    }

    public class ExcelEngine : IDisposable
    {
        public ExcelApplication Excel { get; } = new ExcelApplication();

        public void Dispose()
        {
            Excel.Workbooks.Dispose();
        }
    }

    public class ExcelApplication
    {
        public WorkbookCollection Workbooks { get; } = new WorkbookCollection();
    }

    public class WorkbookCollection
    {
        readonly List<Workbook> _created = new List<Workbook>();

        public IWorkbook Create(int sheetCount)
        {
            Workbook workbook = new Workbook(sheetCount);
            _created.Add(workbook);
            return workbook;
        }

        internal void Dispose()
        {
            _created.ForEach(workbook => workbook.Dispose());
        }
    }

    public interface IWorkbook
    {
        ExcelVersion Version { get; set; }
        IReadOnlyList<IWorksheet> Worksheets { get; }
        void SaveAs(string fileName);
    }

    public interface IWorksheet
    {
        string Name { set; }
        RangeIndexer<string> Range { get; }
        RangeIndexer<int> Rows { get; }
        RangeIndexer<int> Columns { get; }
    }

    public class RangeIndexer<TKey>
    {
        readonly Func<TKey, IXLRangeBase> _find;

        internal RangeIndexer(Func<TKey, IXLRangeBase> find)
        {
            _find = find;
        }

        public CellRange this[TKey key] => new CellRange(_find(key));
    }

    public class CellRange
    {
        readonly IXLRangeBase _range;

        internal CellRange(IXLRangeBase range)
        {
            _range = range;
        }

        public string Value
        {
            get => _range.FirstCell().Value.ToString(CultureInfo.CurrentCulture);
            set => _range.FirstCell().Value = double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double number)
                && double.IsFinite(number) ? number : value;
        }

        public RangeIndexer<int> Cells => new RangeIndexer<int>(i => _range.AsRange().Cell(1, i + 1).AsRange());

        public double ColumnWidth
        {
            set => _range.Worksheet.Column(_range.RangeAddress.FirstAddress.ColumnNumber).Width = value;
        }

        public CellStyle CellStyle => new CellStyle(_range.Style);
    }

    public class CellStyle
    {
        readonly IXLStyle _style;

        internal CellStyle(IXLStyle style)
        {
            _style = style;
        }

        public string NumberFormat
        {
            set => _style.NumberFormat.Format = value;
        }

        public CellFont Font => new CellFont(_style.Font);
    }

    public class CellFont
    {
        readonly IXLFont _font;

        internal CellFont(IXLFont font)
        {
            _font = font;
        }

        public bool Bold
        {
            set => _font.Bold = value;
        }

        public string FontName
        {
            set => _font.FontName = value;
        }

        public double Size
        {
            set => _font.FontSize = value;
        }
    }

    class Workbook : IWorkbook
    {
        readonly XLWorkbook _workbook = new XLWorkbook();

        internal Workbook(int sheetCount)
        {
            Worksheets = Enumerable.Range(0, sheetCount).Select(i => (IWorksheet)new Worksheet(_workbook.AddWorksheet())).ToList();
        }

        public ExcelVersion Version { get; set; }

        public IReadOnlyList<IWorksheet> Worksheets { get; }

        public void SaveAs(string fileName)
        {
            using (FileStream file = File.Create(fileName))
            {
                _workbook.SaveAs(file);
            }
        }

        internal void Dispose()
        {
            _workbook.Dispose();
        }
    }

    class Worksheet : IWorksheet
    {
        readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name
        {
            set => _sheet.Name = value;
        }

        public RangeIndexer<string> Range => new RangeIndexer<string>(address => _sheet.Range(address));

        public RangeIndexer<int> Rows => new RangeIndexer<int>(i => _sheet.Row(i + 1));

        public RangeIndexer<int> Columns => new RangeIndexer<int>(i => _sheet.Column(i + 1));
    }
}
