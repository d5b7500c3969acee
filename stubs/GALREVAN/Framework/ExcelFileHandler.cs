// Stand-in for GALREVAN.Framework.BackgroundProcesses.ImportExport (the GALREVAN framework, not part of this module):
// the ExcelFileHandler that opens a workbook file, gives its worksheets and table styles, and saves it, through the
// XlsIO stand-in.
using ClosedXML.Excel;
using Syncfusion.XlsIO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    public class ExcelFileHandler : IDisposable
    {
        private readonly Workbook _workbook;

        public ExcelFileHandler(string path, FileMode mode)
        {
            using var stream = new FileStream(path, mode, FileAccess.Read);
            _workbook = new Workbook(stream);
        }

        public void DefaultConfigureExcel()
        {
            // ClosedXML always writes the xlsx format: there is nothing to set.
        }

        public IWorksheet GetWorksheet(int index) => _workbook.GetWorksheet(index);

        public IStyle CreateStyleTableRowCenter() => new Style { Alignment = XLAlignmentHorizontalValues.Center, Bordered = true };

        public IStyle CreateStyleTableRowRight() => new Style { Alignment = XLAlignmentHorizontalValues.Right, Bordered = true };

        public IStyle CreateStyleTableRowLeft() => new Style { Alignment = XLAlignmentHorizontalValues.Left, Bordered = true };

        public IStyle StyleHeader() => new Style { Alignment = XLAlignmentHorizontalValues.Center, Bordered = true, Bold = true };

        public MemoryStream SaveMemoryStream()
        {
            var stream = new MemoryStream();
            _workbook.SaveAs(stream);
            stream.Position = 0;
            return stream;
        }

        public void Dispose() => _workbook.Dispose();
    }
}
