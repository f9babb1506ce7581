// Stand-in for Syncfusion.XlsIO: a workbook opened from an .xlsx stream (read through ClosedXML) or from CSV text
// split by the application's CSVSeparator, seen as worksheets of 1-based cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Xlsx }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        string CSVSeparator { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
    }

    public interface IWorksheets : IEnumerable<IWorksheet> { }

    public interface IWorksheet
    {
        IRange UsedRange { get; }
        IRange Range { get; }
    }

    public interface IRange
    {
        int LastColumn { get; }
        string Value { get; }
        IRange this[int row, int column] { get; }
    }

    public sealed class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        public void Dispose() { }

        private sealed class Application : IApplication, IWorkbooks
        {
            public ExcelVersion DefaultVersion { get; set; }
            public string CSVSeparator { get; set; } = ",";
            public IWorkbooks Workbooks => this;

            public IWorkbook Open(Stream stream)
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                var data = bytes.ToArray();
                // An .xlsx file is a zip archive, which starts with "PK".
                if (data.Length > 1 && data[0] == 'P' && data[1] == 'K')
                {
                    using var workbook = new XLWorkbook(new MemoryStream(data));
                    return new Workbook(workbook.Worksheets.Select(sheet => Cells(sheet)));
                }
                using var reader = new StreamReader(new MemoryStream(data));
                var rows = new List<string[]>();
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    rows.Add(line.Split(new[] { CSVSeparator }, StringSplitOptions.None));
                return new Workbook(new[] { rows.ToArray() });
            }

            private static string[][] Cells(IXLWorksheet sheet)
            {
                var used = sheet.RangeUsed();
                if (used == null)
                    return new string[0][];
                var lastRow = used.LastRow().RowNumber();
                var lastColumn = used.LastColumn().ColumnNumber();
                return Enumerable.Range(1, lastRow).Select(row => Enumerable.Range(1, lastColumn).Select(column => sheet.Cell(row, column).GetFormattedString()).ToArray()).ToArray();
            }
        }

        private sealed class Workbook : IWorkbook, IWorksheets
        {
            private readonly List<IWorksheet> sheets;

            public Workbook(IEnumerable<string[][]> sheets) => this.sheets = sheets.Select(cells => (IWorksheet)new Worksheet(cells)).ToList();

            public IWorksheets Worksheets => this;
            public IEnumerator<IWorksheet> GetEnumerator() => sheets.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class Worksheet : IWorksheet, IRange
        {
            private readonly string[][] cells;

            public Worksheet(string[][] cells) => this.cells = cells;

            public IRange UsedRange => this;
            public IRange Range => this;
            public int LastColumn => cells.Length == 0 ? 0 : cells.Max(row => row.Length);
            public string Value => this[1, 1].Value;
            public IRange this[int row, int column] => new Cell(row <= cells.Length && column <= cells[row - 1].Length ? cells[row - 1][column - 1] : "");
        }

        private sealed class Cell : IRange
        {
            public Cell(string value) => Value = value;

            public int LastColumn => 1;
            public string Value { get; }
            public IRange this[int row, int column] => this;
        }
    }
}
