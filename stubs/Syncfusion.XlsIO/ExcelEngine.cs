// Stand-in for Syncfusion.XlsIO: a workbook opened from an .xlsx stream (read through ClosedXML) or from CSV text
// split by the application's CSVSeparator, or created empty; its worksheets are 1-based cells, and SaveAs writes
// the workbook as .xlsx through ClosedXML.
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
        IWorkbook Create(int worksheetCount);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void SaveAs(Stream stream);
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        IRange UsedRange { get; }
        IRange Range { get; }
    }

    public interface IRange
    {
        int LastRow { get; }
        int LastColumn { get; }
        string Value { get; set; }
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

            public IWorkbook Create(int worksheetCount) => new Workbook(Enumerable.Range(0, worksheetCount).Select(_ => new Worksheet()));

            public IWorkbook Open(Stream stream)
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                var data = bytes.ToArray();
                // An .xlsx file is a zip archive, which starts with "PK".
                if (data.Length > 1 && data[0] == 'P' && data[1] == 'K')
                {
                    using var workbook = new XLWorkbook(new MemoryStream(data));
                    return new Workbook(workbook.Worksheets.Select(Read));
                }
                var sheet = new Worksheet();
                using var reader = new StreamReader(new MemoryStream(data));
                var row = 0;
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    row++;
                    var values = line.Split(new[] { CSVSeparator }, StringSplitOptions.None);
                    for (var column = 0; column < values.Length; column++)
                        sheet.Cells[(row, column + 1)] = values[column];
                }
                return new Workbook(new[] { sheet });
            }

            private static Worksheet Read(IXLWorksheet source)
            {
                var sheet = new Worksheet();
                foreach (var cell in source.CellsUsed())
                    sheet.Cells[(cell.Address.RowNumber, cell.Address.ColumnNumber)] = cell.GetFormattedString();
                return sheet;
            }
        }

        private sealed class Workbook : IWorkbook, IWorksheets
        {
            private readonly List<Worksheet> sheets;

            public Workbook(IEnumerable<Worksheet> sheets) => this.sheets = sheets.ToList();

            public IWorksheets Worksheets => this;
            public IWorksheet this[int index] => sheets[index];
            public IEnumerator<IWorksheet> GetEnumerator() => sheets.Cast<IWorksheet>().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public void SaveAs(Stream stream)
            {
                using var workbook = new XLWorkbook();
                for (var index = 0; index < sheets.Count; index++)
                {
                    var target = workbook.Worksheets.Add("Sheet" + (index + 1));
                    foreach (var cell in sheets[index].Cells)
                        target.Cell(cell.Key.Row, cell.Key.Column).Value = cell.Value;
                }
                workbook.SaveAs(stream);
            }
        }

        private sealed class Worksheet : IWorksheet, IRange
        {
            public readonly Dictionary<(int Row, int Column), string> Cells = new Dictionary<(int, int), string>();

            public IRange UsedRange => this;
            public IRange Range => this;
            public int LastRow => Cells.Count == 0 ? 0 : Cells.Keys.Max(c => c.Row);
            public int LastColumn => Cells.Count == 0 ? 0 : Cells.Keys.Max(c => c.Column);
            public string Value { get => this[1, 1].Value; set => this[1, 1].Value = value; }
            public IRange this[int row, int column] => new Cell(this, row, column);
        }

        private sealed class Cell : IRange
        {
            private readonly Worksheet sheet;
            private readonly int row;
            private readonly int column;

            public Cell(Worksheet sheet, int row, int column) => (this.sheet, this.row, this.column) = (sheet, row, column);

            public int LastRow => row;
            public int LastColumn => column;

            public string Value
            {
                get => sheet.Cells.TryGetValue((row, column), out var value) ? value : "";
                set => sheet.Cells[(row, column)] = value;
            }

            public IRange this[int row, int column] => this;
        }
    }
}
