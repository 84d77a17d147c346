// Stands in for the licence classes of Aspose.Cells, Aspose.Words and Aspose.Slides
// (`new Aspose.*.License().SetLicense(...)`). No licence key exists here and none is made, so no
// licence can ever be verified: like the real library without a valid licence, SetLicense with a
// file name that is not there throws FileNotFoundException, and a licence that is there (file or
// stream) throws InvalidOperationException because its signature cannot be checked; a null or
// empty name is accepted and leaves the library unlicensed. The libraries keep working in
// evaluation mode: what this stand-in does of the evaluation limits is said in Cells.cs (the extra
// "Evaluation Warning" sheet); Words and Slides draw no evaluation watermark, since the layout and
// the PDF are LibreOffice's.
using System;
using System.IO;

namespace SharePint.Stubs
{
    internal static class AsposeLicense
    {
        public static void Set(string licenseName)
        {
            if (string.IsNullOrEmpty(licenseName)) return;
            if (!File.Exists(licenseName)) throw new FileNotFoundException("Cannot find license '" + licenseName + "'.", licenseName);
            throw Unverified();
        }

        public static void Set(Stream stream)
        {
            if (stream == null) return;
            throw Unverified();
        }

        static Exception Unverified() =>
            new InvalidOperationException("The license is not valid: no key is installed to verify its signature; the library stays in evaluation mode.");
    }
}

namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(string licenseName) => SharePint.Stubs.AsposeLicense.Set(licenseName);
        public void SetLicense(Stream stream) => SharePint.Stubs.AsposeLicense.Set(stream);
    }
}

namespace Aspose.Words
{
    public class License
    {
        public void SetLicense(string licenseName) => SharePint.Stubs.AsposeLicense.Set(licenseName);
        public void SetLicense(Stream stream) => SharePint.Stubs.AsposeLicense.Set(stream);
    }
}

namespace Aspose.Slides
{
    public class License
    {
        public void SetLicense(string licenseName) => SharePint.Stubs.AsposeLicense.Set(licenseName);
        public void SetLicense(Stream stream) => SharePint.Stubs.AsposeLicense.Set(stream);
    }
}
