// Stand-in for Syncfusion XlsIO, Syncfusion.Drawing and Syncfusion.Licensing (a paid library, not served here): the
// worksheet, range and style members that the module calls, handing the work on to ClosedXML. The licence check stays
// in force: no key is valid here, and every workbook saved while unlicensed carries the trial-version worksheet last,
// as the real library's does.
using System.Globalization;
using ClosedXML.Excel;
using Syncfusion.Drawing;
using Syncfusion.Licensing;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // The stand-in knows no valid key: every key is refused and the licence stays unregistered.
        internal static bool IsRegistered => false;

        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

namespace Syncfusion.Drawing
{
    public sealed class Color
    {
        private Color(XLColor value)
        {
            Value = value;
        }

        public static Color Yellow { get; } = new Color(XLColor.Yellow);

        internal XLColor Value { get; }
    }
}

namespace Syncfusion.XlsIO
{
    public interface IWorksheet
    {
        IRange Range { get; }
        IRange[] Rows { get; }
        void SetDefaultRowStyle(int rowIndex, IStyle style);
    }

    public interface IRange
    {
        IRange this[string name] { get; }
        string Text { get; set; }
        double Number { get; set; }
        string Value { get; set; }
        IStyle CellStyle { get; set; }
    }

    public interface IStyle
    {
        string NumberFormat { get; set; }
        Color Color { get; set; }
        IFont Font { get; }
    }

    public interface IFont
    {
        bool Bold { get; set; }
    }

    /// <summary>
    /// A workbook read from a stream, saved with the trial-version worksheet while the licence is unregistered
    /// </summary>
    public sealed class Workbook : IDisposable
    {
        private const string TrialSheetName = "Evaluation Warning";
        private readonly XLWorkbook _workbook;

        public Workbook(Stream stream)
        {
            // ClosedXML reads from its stream until it saves: it gets a copy, so that the caller may close its own
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            _workbook = new XLWorkbook(copy);
        }

        public IWorksheet GetWorksheet(int index) => new Worksheet(_workbook.Worksheet(index + 1));

        public void SaveAs(Stream stream)
        {
            if (!SyncfusionLicenseProvider.IsRegistered && !_workbook.Worksheets.Contains(TrialSheetName))
            {
                _workbook.AddWorksheet(TrialSheetName).Cell(1, 1).Value = "Created with a trial version of Syncfusion Essential XlsIO";
            }

            _workbook.SaveAs(stream);
        }

        public void Dispose() => _workbook.Dispose();
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet _sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public IRange Range => new CellRange(_sheet.RangeUsed() ?? _sheet.Range("A1"));

        public IRange[] Rows => Enumerable.Range(1, _sheet.LastRowUsed()?.RowNumber() ?? 0)
            .Select(x => (IRange)new CellRange(_sheet.Row(x).AsRange()))
            .ToArray();

        public void SetDefaultRowStyle(int rowIndex, IStyle style) => ((Style)style).ApplyTo(_sheet.Row(rowIndex).Style);
    }

    internal class CellRange : IRange
    {
        private readonly IXLRange _range;

        public CellRange(IXLRange range)
        {
            _range = range;
        }

        public IRange this[string name] => new CellRange(_range.Worksheet.Range(name));

        public string Text
        {
            get => _range.FirstCell().GetString();
            set => _range.Value = value is null ? Blank.Value : value;
        }

        public double Number
        {
            get => _range.FirstCell().GetDouble();
            set => _range.Value = value;
        }

        public string Value
        {
            get => _range.FirstCell().Value.ToString(CultureInfo.CurrentCulture);
            set => _range.Value = value is null ? Blank.Value : value;
        }

        public IStyle CellStyle
        {
            get => new Style(_range.Style);
            set => ((Style)value).ApplyTo(_range.Style);
        }
    }

    /// <summary>
    /// A cell style: set on cells, it writes through to them; made alone, it is applied where it is assigned
    /// </summary>
    public class Style : IStyle, IFont
    {
        private readonly IXLStyle _cells;
        private string _numberFormat;
        private Color _color;
        private bool? _bold;

        public Style(IXLStyle cells = null)
        {
            _cells = cells;
        }

        internal XLAlignmentHorizontalValues? Alignment { get; init; }

        internal bool Bordered { get; init; }

        public string NumberFormat
        {
            get => _numberFormat;
            set { _numberFormat = value; ApplyTo(_cells); }
        }

        public Color Color
        {
            get => _color;
            set { _color = value; ApplyTo(_cells); }
        }

        public IFont Font => this;

        public bool Bold
        {
            get => _bold == true;
            set { _bold = value; ApplyTo(_cells); }
        }

        internal void ApplyTo(IXLStyle target)
        {
            if (target == null)
            {
                return;
            }

            if (_numberFormat != null) target.NumberFormat.Format = _numberFormat;
            if (_color != null) target.Fill.BackgroundColor = _color.Value;
            if (_bold.HasValue) target.Font.Bold = _bold.Value;
            if (Alignment.HasValue) target.Alignment.Horizontal = Alignment.Value;
            if (Bordered) target.Border.OutsideBorder = XLBorderStyleValues.Thin;
        }
    }
}
