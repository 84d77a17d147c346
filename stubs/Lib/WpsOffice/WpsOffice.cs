// Stands in for WPS Office's COM automation servers "KWps.Application" (writer), "KET.Application"
// (spreadsheets) and "KWPP.Application" (presentations), which FileTransform starts through
// Type.GetTypeFromProgID: Mono cannot activate COM, so FileTransform looks the ProgIds up here
// (Com.GetTypeFromProgID) and drives these classes by late binding with the same calls. The
// export to PDF is handed to LibreOffice.
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using SharePint.Stubs;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WpsOffice
{
    public static class Com
    {
        // The stand-in class registered under the ProgId, or null when there is none (as
        // Type.GetTypeFromProgID answers for an unregistered ProgId).
        public static Type GetTypeFromProgID(string progID) =>
            typeof(Com).Assembly.GetTypes().FirstOrDefault(t =>
                t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == progID));
    }

    // An opened file: its path until it is exported.
    public abstract class OfficeFile
    {
        protected readonly string File;

        protected OfficeFile(string file)
        {
            if (!System.IO.File.Exists(file)) throw new FileNotFoundException("Could not find file.", file);
            File = file;
        }

        protected void ExportPdf(string pdfFile) => LibreOffice.ToPdf(File, pdfFile);

        public void Close() { }
    }

    [ProgId("KWps.Application")]
    public class WriterApplication
    {
        public WriterDocuments Documents { get; } = new WriterDocuments();

        public void Quit() { }
    }

    public class WriterDocuments
    {
        public WriterDocument Open(string FileName, bool Visible = true) => new WriterDocument(FileName);
    }

    public class WriterDocument : OfficeFile
    {
        internal WriterDocument(string file) : base(file) { }

        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat)
        {
            if (ExportFormat != WdExportFormat.wdExportFormatPDF) throw new NotSupportedException("Only PDF export is stood in for.");
            ExportPdf(OutputFileName);
        }
    }

    [ProgId("KET.Application")]
    public class SpreadsheetApplication
    {
        public SpreadsheetApplication Application => this;

        public SpreadsheetWorkbooks Workbooks { get; } = new SpreadsheetWorkbooks();

        public void Quit() { }
    }

    public class SpreadsheetWorkbooks
    {
        // The optional COM parameters (UpdateLinks ... CorruptLoad) arrive as Type.Missing.
        public SpreadsheetWorkbook Open(string Filename, params object[] options) => new SpreadsheetWorkbook(Filename);
    }

    public class SpreadsheetWorkbook : OfficeFile
    {
        internal SpreadsheetWorkbook(string file) : base(file) { }

        public void ExportAsFixedFormat(XlFixedFormatType Type, string Filename, XlFixedFormatQuality Quality,
            bool IncludeDocProperties, bool IgnorePrintAreas, params object[] options)
        {
            if (Type != XlFixedFormatType.xlTypePDF) throw new NotSupportedException("Only PDF export is stood in for.");
            ExportPdf(Filename);
        }
    }

    [ProgId("KWPP.Application")]
    public class PresentationApplication
    {
        public PresentationFiles Presentations { get; } = new PresentationFiles();

        public void Quit() { }
    }

    public class PresentationFiles
    {
        public PresentationFile Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow) =>
            new PresentationFile(FileName);
    }

    public class PresentationFile : OfficeFile
    {
        internal PresentationFile(string file) : base(file) { }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            if (FileFormat != PpSaveAsFileType.ppSaveAsPDF) throw new NotSupportedException("Only PDF saving is stood in for.");
            ExportPdf(FileName);
        }
    }
}
