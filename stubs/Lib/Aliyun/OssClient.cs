// Stands in for OssClient, the object-storage upload client of a private library (namespace
// Com.Bravelio.Order; not served): the file is stored under the site's Upload/oss/ folder and its
// address on this site is answered.
using System;
using System.IO;

namespace Com.Bravelio.Order
{
    public class OssClient
    {
        /// <summary>Stores data as Upload/oss/yyyyMMdd/&lt;new name&gt;&lt;extension of fileName&gt;; returns its path on the site.</summary>
        public string UploadFile(byte[] data, string fileName)
        {
            var path = $"/Upload/oss/{DateTime.Now:yyyyMMdd}/{Guid.NewGuid():N}{Path.GetExtension(fileName ?? "").ToLowerInvariant()}";
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            return path;
        }
    }
}
