// Not a library of its own: the one place where the stand-ins of Aspose.Words, Aspose.Slides,
// Aspose.Cells (PDF saving) and of WPS Office's COM servers hand an office file to LibreOffice
// (`soffice --headless --convert-to pdf`, Debian's libreoffice-writer/-calc/-impress) and count
// the pages of the result with iTextSharp's PdfReader.
using System;
using System.Diagnostics;
using System.IO;

namespace SharePint.Stubs
{
    internal static class LibreOffice
    {
        static readonly object Gate = new object();

        // The PDF that LibreOffice makes of the file; throws when the file is missing or soffice
        // writes no PDF (unreadable file, soffice not installed, timeout).
        public static byte[] ToPdf(string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException("Could not find file.", file);
            var outDir = Path.Combine(Path.GetTempPath(), "sharepint-pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            try
            {
                // One soffice at a time per process, each process with a profile of its own (the site's
                // user may have no home, and two soffice on one profile get in each other's way).
                var profile = new Uri(Path.Combine(Path.GetTempPath(), "sharepint-soffice-" + Process.GetCurrentProcess().Id)).AbsoluteUri;
                var start = new ProcessStartInfo("soffice",
                    $"-env:UserInstallation={profile} --headless --norestore --convert-to pdf --outdir \"{outDir}\" \"{Path.GetFullPath(file)}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                string error;
                lock (Gate)
                {
                    using (var soffice = Process.Start(start))
                    {
                        var output = soffice.StandardOutput.ReadToEndAsync();
                        var errors = soffice.StandardError.ReadToEndAsync();
                        if (!soffice.WaitForExit(180000))
                        {
                            soffice.Kill();
                            throw new TimeoutException("LibreOffice did not convert " + file + " within 3 minutes.");
                        }
                        error = errors.Result;
                    }
                }
                var pdf = Path.Combine(outDir, Path.GetFileNameWithoutExtension(file) + ".pdf");
                if (!File.Exists(pdf)) throw new InvalidOperationException("LibreOffice could not convert " + file + ": " + error);
                return File.ReadAllBytes(pdf);
            }
            finally
            {
                Directory.Delete(outDir, true);
            }
        }

        public static void ToPdf(string file, string pdfFile) => File.WriteAllBytes(pdfFile, ToPdf(file));

        public static int CountPages(byte[] pdf)
        {
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf)) return reader.NumberOfPages;
        }
    }
}
