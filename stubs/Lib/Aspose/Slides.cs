// Stands in for Aspose.Slides (paid licence, not served): `new Presentation(path)`,
// `Slides.Count` and `Save(path, Export.SaveFormat.Pdf)`, as used to count the slides of a
// PowerPoint upload before printing. LibreOffice converts the presentation to PDF (one page per
// slide; it leaves hidden slides out) and iTextSharp counts the pages. Licence: see License.cs.
using SharePint.Stubs;
using System;
using System.IO;

namespace Aspose.Slides
{
    public class Presentation
    {
        internal readonly byte[] Pdf;

        public Presentation(string file)
        {
            Pdf = LibreOffice.ToPdf(file);
            Slides = new SlideCollection(LibreOffice.CountPages(Pdf));
        }

        public SlideCollection Slides { get; }

        public void Save(string fname, Export.SaveFormat format)
        {
            if (format != Export.SaveFormat.Pdf) throw new NotSupportedException("Only PDF saving is stood in for.");
            File.WriteAllBytes(fname, Pdf);
        }
    }

    public class SlideCollection
    {
        internal SlideCollection(int count) { Count = count; }

        public int Count { get; }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Pdf = 1,
    }
}
