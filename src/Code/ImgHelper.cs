/*
 * Image helpers. One scales an image in memory so it fits a box and keeps its aspect ratio; the
 * other downloads a remote image into a fixed upload folder and returns the local path.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Web.Hosting;

namespace SharePint.Code
{
    /// <summary>
    /// 图片工具
    /// </summary>
    public static class ImgHelper
    {
        /// <summary>
        /// 等比缩放到指定宽高之内
        /// </summary>
        public static Image ZoomImage(Image src, int width, int height)
        {
            // The smaller ratio wins so that both sides fit: 800×600 into 400×400 gives scale 0.5
            // and a 400×300 result, and a box larger than the image enlarges it.
            double scale = System.Math.Min((double)width / src.Width, (double)height / src.Height);
            width = (int)(src.Width * scale);
            height = (int)(src.Height * scale);
            // The returned bitmap is a new object that belongs to the caller; src is not disposed
            // here.
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(src, 0, 0, width, height);
            }
            return bitmap;
        }

        /// <summary>
        /// 下载图片到 ~/Upload/down/qrcode/{fileName}，返回本地物理路径
        /// </summary>
        public static string DownloadImg(this string url, string fileName)
        {
            string folder = HostingEnvironment.MapPath("~/Upload/down/qrcode/");
            // CreateDirectory does nothing when the folder already exists, and DownloadFile
            // overwrites any file of the same name.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            using (var client = new WebClient())
            {
                client.DownloadFile(url, path);
            }
            return path;
        }
    }
}
