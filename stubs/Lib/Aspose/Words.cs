// Stands in for Aspose.Words (paid licence, not served): `new Document(path)`, `PageCount` and
// `Save(path, SaveFormat.Pdf)`, as used to count the pages of a Word upload before printing. The
// document is laid out by LibreOffice (converted to PDF when opened, as Aspose lays it out when it
// loads) and the pages are counted with iTextSharp. Licence: see License.cs.
using SharePint.Stubs;
using System;
using System.IO;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Pdf = 40,
    }

    public class Document
    {
        readonly byte[] pdf;

        public Document(string fileName)
        {
            pdf = LibreOffice.ToPdf(fileName);
        }

        public int PageCount => LibreOffice.CountPages(pdf);

        public void Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat != SaveFormat.Pdf) throw new NotSupportedException("Only PDF saving is stood in for.");
            File.WriteAllBytes(fileName, pdf);
        }
    }
}
