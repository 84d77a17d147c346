/*
 * Static helpers, mostly string extensions, for file work in an ASP.NET application; GetMapPath
 * turns a site-relative path into a physical one for the stream, hash and write helpers.
 * FileAddMd5, FileCheckMd5 and Md5Buffer keep a 32-character uppercase hex MD5 trailer at the end
 * of a file. EncryptFile and DecryptFile run DES with a key and IV taken from the SHA-1 of a
 * passphrase. The remaining methods download images named in HTML, read and write text, copy
 * directory trees, and send images or attachments in the current HTTP response.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;

namespace SharePint.Code
{
    public static class FilesHelper
    {
        /// <summary>
        /// 读取文件到缓存流
        /// </summary>
        /// <param name="filepath">文件虚拟地址</param>
        /// <returns></returns>
        public static MemoryStream ToMemoryStream(this string filepath)
        {
            // The whole file is read into one array and then wrapped, so the returned stream is a
            // copy and the file is already closed.
            var fs = new FileStream(GetMapPath(filepath) ?? throw new  InvalidOperationException("文件地址错误"), FileMode.Open, FileAccess.Read);
            var data = new byte[fs.Length];
            fs.Read(data, 0, Convert.ToInt32(fs.Length));
            fs.Close();
            return new MemoryStream(data);
        }

        /// <summary>
        /// 获取文件字节流
        /// </summary>
        /// <param name="filepath">文件虚拟地址</param>
        /// <returns></returns>
        public static FileStream ToFileStream(this string filepath)
        {
            FileStream result = null;
            // A null or empty path, or a mapped path with no file, yields null rather than an
            // exception.
            if (string.IsNullOrEmpty(filepath))
            {
                return null;
            }
            filepath = GetMapPath(filepath);
            if(File.Exists(filepath))
            {
                // FileMode.Open without an access argument opens for read and write; the caller
                // owns the returned stream and must close it.
                result = new FileStream(filepath, FileMode.Open);
            }
            return result;
        }

        /// <summary>
        /// 获取真实路径
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private static string GetMapPath(this string strPath)
        {
            // Inside a request the path is resolved by Server.MapPath after prefixing "~", so
            // "/upload/a.txt" becomes "~/upload/a.txt".
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Server.MapPath($"~{strPath}");
            }
            strPath = strPath.Replace("/", "\\");
            if (strPath.StartsWith("\\"))
            {
                strPath = strPath.TrimStart('\\');
            }
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath);
        }
        /// <summary>
        /// 获取真实路径
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetWebAppMapPath(string strPath)
        {
            return HttpContext.Current.Server.MapPath($"~{strPath}");
        }
        /// <summary>
        /// 获取文件MD5码
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileMd5(this string fileName)
        {
            // The file is hashed in 1 MB chunks so it is never fully loaded, and only the last
            // chunk goes through TransformFinalBlock.
            FileStream fileStream = new FileStream(GetMapPath(fileName), FileMode.Open, FileAccess.Read, FileShare.Read);
            //创建缓冲区，并预先分配1MB大小的内存
            const int SizePerTime = 1024 * 1024;
            byte[] dataBuffer = new byte[SizePerTime];
            //创建MD5的哈希对象
            MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
            md5Hash.Initialize();
            long offset = 0;
            while (offset < fileStream.Length)
            {
                var readSize = SizePerTime;
                var bytesRemaining = fileStream.Length - offset;
                if (bytesRemaining < SizePerTime)
                {
                    readSize = (int)bytesRemaining;
                }
                fileStream.Read(dataBuffer, 0, readSize);
                // For a 2.5 MB file the reads are 1 MB, 1 MB and 0.5 MB; after the third read,
                // offset + readSize equals the length, so that chunk finalizes the hash and the
                // loop then ends.
                if (offset + readSize < fileStream.Length)
                {
                    md5Hash.TransformBlock(dataBuffer, 0, readSize, dataBuffer, 0);
                }
                else
                {
                    //最后一块数据，使用下面的方法结束计算
                    md5Hash.TransformFinalBlock(dataBuffer, 0, readSize);
                }
                offset += SizePerTime;
            }
            // An empty file skips the loop, so a zero-length final block is needed before Hash can
            // be read.
            if (fileStream.Length == 0)
            {
                md5Hash.TransformFinalBlock(dataBuffer, 0, 0);
            }
            fileStream.Close();
            byte[] rtBuffer = md5Hash.Hash;
            md5Hash.Clear();
            var sb = new StringBuilder(32);
            foreach (var b in rtBuffer)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// (ILMerge.exe ,SignTool.exe)文件添加MD5值，方便下一次判读文件是否已经更新
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool FileAddMd5(this string path)
        {
            // check is true when the file does not yet end with a valid trailer, so calling this
            // twice appends only one checksum.
            bool check = !FileCheckMd5(path);

            try
            {
                // The path is used as given and is not mapped as in GetFileMd5, so a physical path
                // is expected.
                FileStream fsSour = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] fileBuffer = new byte[fsSour.Length];
                fsSour.Read(fileBuffer, 0, (int)fsSour.Length);
                fsSour.Close();
                if (check)
                {
                    // The checksum covers the whole current content and is appended as 32 ASCII
                    // characters, the layout FileCheckMd5 reads back.
                    string s = Md5Buffer(fileBuffer, 0, fileBuffer.Length);
                    //计算字符串的MD5
                    byte[] md5 = Encoding.ASCII.GetBytes(s);

                    FileStream fsWrite = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                    fsWrite.Write(fileBuffer, 0, fileBuffer.Length);
                    fsWrite.Write(md5, 0, md5.Length);
                    fsWrite.Close();
                }
                else
                {
                    // When a valid trailer already exists, the same bytes are written back from
                    // the start, so the content stays as it was.
                    FileStream fsWrite = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
                    fsWrite.Write(fileBuffer, 0, fileBuffer.Length);
                    fsWrite.Close();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool FileCheckMd5(string path)
        {
            try
            {
                FileStream fsRead = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] fileBuffer = new byte[fsRead.Length];
                fsRead.Read(fileBuffer, 0, (int)fsRead.Length);
                fsRead.Close();
                // The last 32 bytes are taken as the stored checksum and everything before them is
                // hashed; a file shorter than 32 bytes gives a negative count, which throws and
                // ends in false.
                string s = Md5Buffer(fileBuffer, 0, fileBuffer.Length - 32);
                string fileMd5 = Encoding.ASCII.GetString(fileBuffer, fileBuffer.Length - 32, 32);
                // The comparison is case-sensitive, which works because Md5Buffer produces
                // uppercase hex for both the stored and the computed value.
                return s == fileMd5;
            }
            catch
            {
                return false;
            }
        }

        private static string Md5Buffer(byte[] md5File, int index, int count)
        {
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            byte[] bytes = md5CSP.ComputeHash(md5File, index, count);
            string strResult = BitConverter.ToString(bytes);
            // BitConverter yields pairs such as "3F-A0-..."; removing the dashes leaves 32
            // uppercase hex characters.
            strResult = strResult.Replace("-", "");
            return strResult;
        }

        /// <summary>
        /// 文件加密
        /// </summary>
        /// <param name="filePath">语文件路径</param>
        /// <param name="savePath">新文件路径</param>
        /// <param name="keyStr"></param>
        public static bool EncryptFile(string filePath, string savePath, string keyStr)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // An empty passphrase is replaced by a fixed built-in one, and DecryptFile does the
            // same, so a file round-trips only when both calls receive the same keyStr.
            if (keyStr == "")
            {
                keyStr = "YOUR_FILE_KEY";
            }
            FileStream fr = File.OpenRead(filePath);
            var fileBuffer = new byte[fr.Length];
            fr.Read(fileBuffer, 0, (int)fr.Length);
            fr.Close();
            var keyBuffer = Encoding.Default.GetBytes(keyStr);
            SHA1 sha1 = new SHA1Managed();
            byte[] mixBuffer = sha1.ComputeHash(keyBuffer); //SHA1进行哈希运算获取KEY
            var desKeyBuffer = new byte[8];
            var desIvBuffer = new byte[8];
            // SHA-1 gives 20 bytes: bytes 0 to 7 become the DES key, bytes 8 to 15 the IV, and the
            // last 4 are unused.
            for (int i = 0; i < 8; i++)
                desKeyBuffer[i] = mixBuffer[i]; //用前八位生成加密键
            for (int i = 8; i < 16; i++)
                desIvBuffer[i - 8] = mixBuffer[i]; //用后八位生成初始化向量

            des.Key = desKeyBuffer; //存储密钥
            des.IV = desIvBuffer; //存储初始化向量
            MemoryStream ms = new MemoryStream();
            // The whole plaintext is encrypted in memory, and FlushFinalBlock writes the padded
            // last block before the buffer is copied to savePath, which File.Create overwrites.
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(fileBuffer, 0, fileBuffer.Length);
            cs.FlushFinalBlock();
            fr = File.Create(savePath);
            foreach (byte b in ms.ToArray())
            {
                fr.WriteByte(b);
            }
            fr.Close();
            cs.Close();
            ms.Close();
            // The method only ever returns true; failures surface as exceptions from the file or
            // crypto calls.
            return true;
        }

        /// <summary>
        /// 文件解密
        /// </summary>
        /// <param name="filePath">语密文件路径</param>
        /// <param name="savePath">解密后新文件路径</param>
        /// <param name="keyStr"></param>
        public static bool DecryptFile(string filePath, string savePath, string keyStr)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            if (keyStr == "")
            {
                keyStr = "YOUR_FILE_KEY";
            }
            FileStream fr = File.OpenRead(filePath);
            var encryptedBuffer = new byte[fr.Length];
            fr.Read(encryptedBuffer, 0, (int)fr.Length);
            fr.Close();
            var keyBuffer = Encoding.Default.GetBytes(keyStr);
            SHA1 sha1 = new SHA1Managed();
            var mixBuffer = sha1.ComputeHash(keyBuffer); //SHA1进行哈希运算获取KEY
            var desKeyBuffer = new byte[8];
            var desIvBuffer = new byte[8];
            for (int i = 0; i < 8; i++)
                desKeyBuffer[i] = mixBuffer[i]; //用前八位生成加密键
            for (int i = 8; i < 16; i++)
                desIvBuffer[i - 8] = mixBuffer[i]; //用后八位生成初始化向量

            des.Key = desKeyBuffer; //存储密钥
            des.IV = desIvBuffer; //存储初始化向量
            MemoryStream ms = new MemoryStream();
            // This mirrors EncryptFile step by step with CreateDecryptor, so the key and IV
            // derivation must stay identical in both methods.
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(encryptedBuffer, 0, encryptedBuffer.Length);
            cs.FlushFinalBlock();
            fr = File.Create(savePath);
            foreach (byte b in ms.ToArray())
            {
                fr.WriteByte(b);
            }
            fr.Close();
            cs.Close();
            ms.Close();
            return true;
        }

        private static string[] GetImgTag(string htmlStr)
        {
            // Each match runs from "<img" to the first ">", and the result has one entry per tag
            // in document order.
            var reg = new Regex("<img.+?>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            var strArray = new string[reg.Matches(htmlStr).Count];
            var num = 0;
            foreach (Match match in reg.Matches(htmlStr))
            {
                // A tag without a recognized address contributes an empty string.
                strArray[num] = GetImgUrl(match.Value);
                num++;
            }
            return strArray;
        }
        private static string GetImgUrl(string imgTagStr)
        {
            var src = "";
            var reg = new Regex("http://.+.(?:jpg|gif|bmp|png)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            foreach (Match match in reg.Matches(imgTagStr))
            {
                src = match.Value;
            }
            return src;
        }
        public static string SaveUrlPics(string strHtml, string path) //下载文本中的网络图片
        {
            var time = DateTime.Now.ToString("yyyy-MM");
            var day = DateTime.Now.ToString("dd");
            // path is concatenated directly, so it must end with a separator; images go into path
            // + year-month + "/" + day, which is created when missing.
            path = path + time + "/" + day;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string[] pics = GetImgTag(strHtml);
            try
            {
                foreach (var item in pics)
                {
                    // The prefix is the current time in invariant format with slashes, dashes,
                    // colons and spaces removed, leaving digits plus "_"; two images with the same
                    // file name saved in the same second get one target name, and the later one
                    // overwrites the earlier.
                    string pre = DateTime.Now.ToString(CultureInfo.InvariantCulture) + "_";
                    pre = pre.Replace("/", "");
                    pre = pre.Replace("-", "");
                    pre = pre.Replace(":", "");
                    pre = pre.Replace(" ", "");
                    WebClient wc = new WebClient();
                    // The saved name is the prefix followed by the text after the last "/" of the
                    // address.
                    wc.DownloadFile(item, path + "/" + pre + item.Substring(item.LastIndexOf("/", System.StringComparison.Ordinal) + 1));
                }
            }
            catch (Exception ex)
            {
                // The first failed download stops the loop and its message is returned, and images
                // already saved stay on disk; on success the HTML comes back unchanged.
                return ex.Message;
            }
            return strHtml;
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string Read(string filePath,Encoding encoding = null)
        {
            // A missing file yields an empty string instead of an exception; UTF-8 is used when no
            // encoding is given.
            if (!File.Exists(filePath)) return "";
            return File.ReadAllText(filePath, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// 写入文件，若文件已经存在将覆盖 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="content"></param>
        /// <param name="encoding">若没有指定编码格式，以UTF8的编码格式保存</param>
        /// <returns></returns>
        public static bool Write(string filePath, string content,Encoding encoding = null)
        {
            try
            {
                // Only "~"-prefixed paths are mapped: "~/data/a.txt" becomes
                // GetMapPath("/data/a.txt"), and other paths are used as given.
                if (filePath.StartsWith("~"))
                {
                    filePath = GetMapPath(filePath.TrimStart('~'));
                }
                // Deleting first makes the Append mode below act as an overwrite; File.Delete does
                // not throw when the file is absent.
                File.Delete(filePath);
                using (var fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    // With the default Encoding.UTF8, the StreamWriter writes a byte order mark
                    // before the content.
                    var sw = new StreamWriter(fs, encoding ?? Encoding.UTF8);
                    sw.Write(content);
                    sw.Flush();
                    sw.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 复制文件夹到
        /// </summary>
        /// <param name="fromDir"></param>
        /// <param name="toDir"></param>
        public static void Copy(string fromDir, string toDir)
        {
            var @from = new DirectoryInfo(fromDir);
            var to = new DirectoryInfo(toDir);
            Copy(@from, to);
        }

        /// <summary>
        /// The guard compares both full paths with a trailing separator, without regard to case.
        /// Copying into the source itself or any folder below it throws, while a sibling such as
        /// "C:\a" to "C:\ab" is allowed.
        /// </summary>
        public static void Copy(DirectoryInfo from, DirectoryInfo to)
        {
            //如果父级不相同，拷贝到子目录，会造成无限递归
            if ((to.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(from.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                throw new Exception("父目录不能拷贝到子目录！");

            // A missing source does nothing, and a missing target is created; files of the same
            // name in the target are overwritten.
            if (!from.Exists) return;

            if (!to.Exists) to.Create();

            //文件
            var files = from.GetFiles();
            foreach (var fc in files)
            {
                File.Copy(fc.FullName, Path.Combine(to.FullName, fc.Name), true);
            }
            //文件夹
            var dir = from.GetDirectories();
            foreach (var item in dir)
            {
                // Recursion goes through the string overload, so the guard runs again for each
                // subfolder.
                Copy(item.FullName, Path.Combine(to.FullName, item.Name));
            }
        }
       
        public static void SendImage(FileStream fs)
        {
            // Any format Image.FromStream can read is re-encoded as JPEG, and ClearContent drops
            // earlier buffered output; fs is not closed here and stays with the caller.
            using (var img = Image.FromStream(fs))
            {
                using (var ms1 = new System.IO.MemoryStream())
                {
                    img.Save(ms1, ImageFormat.Jpeg);
                    HttpContext.Current.Response.ClearContent();
                    HttpContext.Current.Response.BinaryWrite(ms1.ToArray());
                    HttpContext.Current.Response.ContentType = "image/jpeg";
                }
            }
        }

        /// <summary>
        /// 通知浏览器下载
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="saveText"></param>
        public static void SendFile(string fileName, string saveText)

        {
            var buffer = Encoding.GetEncoding("GB2312").GetBytes(saveText);
            var memoryStream = new MemoryStream(buffer, 0, buffer.Length, true, true);
            SendFile(fileName, memoryStream);
        }

        /// <summary>
        /// 通知浏览器下载
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ms"></param>
        /// <param name="encoding"></param>
        public static void SendFile(string fileName, MemoryStream ms, Encoding encoding = null)

        {
            // The encoding sets the Charset header and the file-name escaping below; a null stream
            // or an empty name returns before the response is touched.
            encoding = encoding ?? Encoding.UTF8;
            //解决下载在IE8下出现附件已被清除的问题 
            if (ms == null || string.IsNullOrEmpty(fileName)) return;
            var Response = HttpContext.Current.Response;
            Response.Clear();
            Response.AddHeader("Content-Type", "application/octet-stream");
            Response.Charset = encoding.BodyName;
            // The file name is URL-encoded only when a user agent is present and contains neither
            // "Firefox" nor "Chrome"; those browsers, or a missing user agent, get the name as
            // given.
            if (HttpContext.Current.Request.UserAgent != null && !HttpContext.Current.Request.UserAgent.Contains("Firefox") && !HttpContext.Current.Request.UserAgent.Contains("Chrome"))
            {
                fileName = HttpUtility.UrlEncode(fileName,encoding);
            }
            Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
            Response.BinaryWrite(ms.ToArray());
            // The stream is closed and disposed here, so callers must not use it after the call.
            ms.Close();
            ms.Dispose();
            Response.Flush();
            // Response.End stops the request after the flush, so code after a SendFile call does
            // not run.
            Response.End();
        }
    }
}
