/*
 * Applies one shared license file to the Aspose Cells, Words or Slides library before that library
 * is used, and each setter checks the file again on every call. When MapPath yields null, as
 * outside a hosted web app, the bare file name is used and resolved against the current directory.
 */
namespace SharePint.Code
{
    /// <summary>
    /// 使用 Aspose 前设置授权。授权文件 ~/Config/Aspose.Total.lic 不存在时 Aspose 以未授权方式运行。
    /// </summary>
    public class AsposeLicenseHelper
    {
        private static string LicenseFile
        {
            get { return System.Web.Hosting.HostingEnvironment.MapPath("~/Config/Aspose.Total.lic") ?? "Aspose.Total.lic"; }
        }

        public static void SetCellsLicense()
        {
            if (System.IO.File.Exists(LicenseFile)) new Aspose.Cells.License().SetLicense(LicenseFile);
        }

        public static void SetWordsLicense()
        {
            if (System.IO.File.Exists(LicenseFile)) new Aspose.Words.License().SetLicense(LicenseFile);
        }

        public static void SetSlidesLicense()
        {
            if (System.IO.File.Exists(LicenseFile)) new Aspose.Slides.License().SetLicense(LicenseFile);
        }
    }
}
