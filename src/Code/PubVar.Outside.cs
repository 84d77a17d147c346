/*
 * Members of the shared PubVar helper that depend on outside libraries. One saves a
 * payment-arrival tip and may send a WeChat text. The other counts document pages by file
 * extension, using Aspose or iTextSharp and setting the matching Aspose license first.
 */
using System;
using System.IO;
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words;
using SharePint.Context;

namespace SharePint.Code
{
    /// <summary>
    /// PubVar 中用到外部库（微信 SDK、Aspose、iTextSharp）的成员
    /// </summary>
    public static partial class PubVar
    {
        /// <summary>
        /// 保存到账提醒；打印店开启提醒（Istip 为 1）时发微信消息
        /// </summary>
        public static void PrintShopMoneyPush(x_ordertip tip, int isTip, string wxOpenId, string shopName, string orderNo, decimal amount)
        {
            using (var db = new SPContext())
            {
                // The tip row is saved before any message goes out, so it stays recorded even if
                // the WeChat send then throws.
                db.x_ordertip.Add(tip);
                db.SaveChanges();
            }
            if (isTip == 1 && !string.IsNullOrEmpty(wxOpenId))
            {
                var token = Senparc.Weixin.MP.Containers.AccessTokenContainer.GetAccessToken(ConfigHelper.GetConfigString("WxAppId"), false);
                Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendText(token, wxOpenId, string.Format("【到账提醒】{0}：结算单{1}到账{2:0.00}元", shopName, orderNo, amount));
            }
        }

        /// <summary>
        /// 文档页数（Word、PPT、Excel、PDF）
        /// </summary>
        public static int GetWordPage(string physicalPath)
        {
            switch (Path.GetExtension(physicalPath).ToLower())
            {
                case ".doc":
                case ".docx":
                    AsposeLicenseHelper.SetWordsLicense();
                    return new Document(physicalPath).PageCount;
                case ".ppt":
                case ".pptx":
                    AsposeLicenseHelper.SetSlidesLicense();
                    return new Presentation(physicalPath).Slides.Count;
                case ".xls":
                case ".xlsx":
                    AsposeLicenseHelper.SetCellsLicense();
                    // A spreadsheet is rendered to a uniquely named temporary PDF and its pages
                    // are counted, so the count follows Aspose's print layout; finally removes the
                    // file even when counting fails.
                    string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                    new Workbook(physicalPath).Save(pdf, Aspose.Cells.SaveFormat.Pdf);
                    try { return PdfPages(pdf); } finally { File.Delete(pdf); }
                case ".pdf":
                    return PdfPages(physicalPath);
                default:
                    // Any other extension, such as an image, counts as one page.
                    return 1;
            }
        }

        private static int PdfPages(string pdf)
        {
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf))
            {
                return reader.NumberOfPages;
            }
        }
    }
}
