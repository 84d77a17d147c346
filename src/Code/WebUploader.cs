/*
 * Receives one chunk per request and saves it in a temporary folder for that upload. Once the
 * folder holds as many files as chunks, it joins parts 0 to chunks-1 in order into the destination
 * and deletes the folder. The folder name is the MD5 of id, name, size and client address joined
 * by '|', so the chunks of one upload from one client land together.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace SharePint.Code
{
    /// <summary>
    /// WebUploader.js 分片上传：表单字段 id/name/size/chunk/chunks 与文件。
    /// 分片先存 App_Data/chunks，收齐后合并到 saveFolder（相对网站根目录）。
    /// </summary>
    public class WebUploader
    {
        /// <summary>
        /// 处理一次上传请求。文件名为 md5 + fileNameMap(原文件名)；refuse(原文件名) 为真时拒收。
        /// 返回 JsonMsg：合并完成时 msg 为文件网址，否则为分片序号。
        /// </summary>
        public object Process(HttpRequestBase request, string md5, string saveFolder, Func<string, string> fileNameMap, Func<string, bool> refuse)
        {
            if (request.Files.Count == 0 || request.Files[0] == null)
            {
                return new JsonMsg { state = false, msg = "请选择文件" };
            }
            HttpPostedFileBase file = request.Files[0];
            string name = Path.GetFileName(string.IsNullOrEmpty(request.Form["name"]) ? file.FileName : request.Form["name"]);
            if (refuse(name))
            {
                return new JsonMsg { state = false, msg = "文件不允许上传" };
            }
            int chunk, chunks;
            // A missing or bad chunk number becomes 0, so such a request writes over part 0.
            int.TryParse(request.Form["chunk"], out chunk);
            // A missing, bad or zero chunks value means a one-part upload, merged at once.
            if (!int.TryParse(request.Form["chunks"], out chunks) || chunks < 1) chunks = 1;

            string root = HostingEnvironment.MapPath("~/");
            string key = Encrypt(string.Join("|", request.Form["id"], name, request.Form["size"], request.UserHostAddress));
            string tempFolder = Path.Combine(root, "App_Data", "chunks", key);
            Directory.CreateDirectory(tempFolder);
            file.SaveAs(Path.Combine(tempFolder, chunk.ToString()));
            // Completion is judged by file count: with chunks=3 and parts 0 and 2 saved there are
            // 2 files, so the reply names chunk 2 and the upload waits.
            if (Directory.GetFiles(tempFolder).Length < chunks)
            {
                return new JsonMsg { state = true, msg = chunk.ToString() };
            }

            string folder = saveFolder.Replace('\\', '/').Trim('/');
            Directory.CreateDirectory(Path.Combine(root, folder));
            string fileName = md5 + fileNameMap(name);
            using (var target = File.Create(Path.Combine(root, folder, fileName)))
            {
                foreach (var part in Enumerable.Range(0, chunks))
                {
                    using (var source = File.OpenRead(Path.Combine(tempFolder, part.ToString())))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            Directory.Delete(tempFolder, true);
            return new JsonMsg { state = true, msg = "/" + folder + "/" + fileName };
        }

        private static string Encrypt(string s)
        {
            return PublicCommand.Encrypt.CreateInstance().MD5(s);
        }
    }
}
