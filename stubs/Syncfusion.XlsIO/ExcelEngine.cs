// Stand-in for Syncfusion.XlsIO: a workbook opened from an .xlsx stream (read through ClosedXML) or from CSV text
// split by the application's CSVSeparator, or created empty; its worksheets are 1-based cells (a Value that reads as
// a number is kept as one, Text stays text) and pictures, and SaveAs writes the workbook as .xlsx through ClosedXML.
using System.Globalization;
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
        IPictures Pictures { get; }
    }

    public interface IRange
    {
        int LastRow { get; }
        int LastColumn { get; }
        string Value { get; set; }
        string Text { get; set; }
        double Number { get; set; }
        IRange this[int row, int column] { get; }
    }

    public interface IPictures
    {
        IPictureShape AddPicture(int topRow, int leftColumn, Stream stream);
    }

    /// <summary>A picture placed at a cell; its size in pixels, 0 for the image's own.</summary>
    public interface IPictureShape
    {
        int Width { get; set; }
        int Height { get; set; }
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
                    // A separator inside a quoted field still splits it here, and the quotes stay
                    // in the text, where XlsIO reads a quoted CSV field whole.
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

            /// <summary>
            /// The file is always written as .xlsx here, whatever DefaultVersion says, where XlsIO
            /// writes the older .xls format for Excel97to2003.
            /// </summary>
            public void SaveAs(Stream stream)
            {
                using var workbook = new XLWorkbook();
                for (var index = 0; index < sheets.Count; index++)
                {
                    // Sheets are named Sheet1, Sheet2 and so on in the saved file because the
                    // worksheets here keep no names, where XlsIO keeps each sheet's own name.
                    var target = workbook.Worksheets.Add("Sheet" + (index + 1));
                    foreach (var cell in sheets[index].Cells)
                        target.Cell(cell.Key.Row, cell.Key.Column).Value = cell.Value is double number ? number : (XLCellValue)(string)cell.Value;
                    foreach (var picture in sheets[index].Pictures)
                    {
                        var placed = target.AddPicture(new MemoryStream(picture.Image)).MoveTo(target.Cell(picture.Row, picture.Column));
                        if (picture.Width > 0 || picture.Height > 0)
                            placed.WithSize(picture.Width > 0 ? picture.Width : placed.OriginalWidth, picture.Height > 0 ? picture.Height : placed.OriginalHeight);
                    }
                }
                workbook.SaveAs(stream);
            }
        }

        private sealed class Worksheet : IWorksheet, IRange, IPictures
        {
            public readonly Dictionary<(int Row, int Column), object> Cells = new Dictionary<(int, int), object>();
            public readonly List<Picture> Pictures = new List<Picture>();

            public IRange UsedRange => this;
            public IRange Range => this;
            IPictures IWorksheet.Pictures => this;

            public IPictureShape AddPicture(int topRow, int leftColumn, Stream stream)
            {
                var image = new MemoryStream();
                stream.CopyTo(image);
                var picture = new Picture { Row = topRow, Column = leftColumn, Image = image.ToArray() };
                Pictures.Add(picture);
                return picture;
            }
            public int LastRow => Cells.Count == 0 ? 0 : Cells.Keys.Max(c => c.Row);
            public int LastColumn => Cells.Count == 0 ? 0 : Cells.Keys.Max(c => c.Column);
            public string Value { get => this[1, 1].Value; set => this[1, 1].Value = value; }
            public string Text { get => this[1, 1].Text; set => this[1, 1].Text = value; }
            public double Number { get => this[1, 1].Number; set => this[1, 1].Number = value; }
            public IRange this[int row, int column] => new Cell(this, row, column);
        }

        private sealed class Picture : IPictureShape
        {
            public int Row, Column;
            public byte[] Image;
            public int Width { get; set; }
            public int Height { get; set; }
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
                get => sheet.Cells.TryGetValue((row, column), out var value) ? Convert.ToString(value, CultureInfo.CurrentCulture) : "";
                set => sheet.Cells[(row, column)] = double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) ? number : (object)value;
            }

            public string Text
            {
                get => Value;
                set => sheet.Cells[(row, column)] = value;
            }

            public double Number
            {
                get => sheet.Cells.TryGetValue((row, column), out var value) && value is double number ? number : 0;
                set => sheet.Cells[(row, column)] = value;
            }

            /// <summary>
            /// Any row and column asked of a single cell give that same cell here, where in XlsIO
            /// the indices address a cell of the sheet.
            /// </summary>
            public IRange this[int row, int column] => this;
        }
    }
}
