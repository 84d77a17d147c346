// Stands in for the Microsoft.Office.Interop Word, Excel and PowerPoint assemblies (Windows-only
// COM interop): only the enum constants that FileTransform passes to the WPS Office stand-in (see
// WpsOffice/WpsOffice.cs). MsoTriState is reached through the PowerPoint alias by its caller.
namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat
    {
        wdExportFormatPDF = 17,
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType
    {
        xlTypePDF = 0,
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard = 0,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsPDF = 32,
    }
}
