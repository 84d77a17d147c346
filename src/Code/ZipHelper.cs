/*
 * Zips a folder with its subfolders into one file after creating the zip's parent folder; any
 * exception, including one from a bare file name with no folder part, is logged and gives false.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;

namespace SharePint.Code
{
    /// <summary>
    /// 压缩
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 把文件夹打包为 zip；失败返回 false
        /// </summary>
        public static bool PackFiles(string zipPath, string sourceDir)
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(zipPath));
                new FastZip().CreateZip(zipPath, sourceDir, true, null);
                return true;
            }
            catch (Exception ex)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, "【打包文件】" + ex);
                return false;
            }
        }
    }
}
