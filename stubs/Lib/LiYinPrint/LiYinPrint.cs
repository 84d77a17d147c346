// Stands in for the LiYinPrint printer-platform SDK (not served): LiYinPrint.Api.Query reads the
// printers, their settings and prices, LiYinPrint.Api.Print hands over orders and print jobs, and
// LiYinPrint.Log writes a log. The platform is the stand-in server (stubs/Server/standin.py, paths
// /printer-platform/...), reached at the made-up host printer-platform.example through the site's
// proxy setting; it keeps the printers and records the orders and jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace LiYinPrint
{
    public static class Log
    {
        private static readonly object Gate = new object();

        /// <summary>Appends a line to App_Data/liyinprint.log under the application's folder.</summary>
        public static void Info(string message)
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            lock (Gate)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "liyinprint.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }
    }

    internal static class Platform
    {
        /// <summary>Asks the printer platform; null when it answers with an error or cannot be reached.</summary>
        internal static T Call<T>(string path, object body = null) where T : class
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://printer-platform.example/printer-platform/" + path);
                request.Method = body == null ? "GET" : "POST";
                if (body != null)
                {
                    var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                    request.ContentType = "application/json";
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
            catch (WebException e)
            {
                Log.Info($"printer platform {path}: {e.Message}");
                return null;
            }
        }
    }
}

namespace LiYinPrint.Model
{
    public class Printer
    {
        public int printerId { get; set; }
        public int printingid { get; set; }
        public string printerName { get; set; }
        public string printingName { get; set; }
        public string address { get; set; }
        public double lon { get; set; }
        public double lat { get; set; }
        /// <summary>1 normal, 2 under maintenance, 0 out of service.</summary>
        public int state { get; set; }
        /// <summary>Kilometres from the point asked about (GetPrinters only).</summary>
        public double? distance { get; set; }
    }

    /// <summary>What a printer offers, each a comma-separated list, e.g. page "A4,A3".</summary>
    public class PrinterSetting
    {
        public string page { get; set; }
        public string colour { get; set; }
        public string duplex { get; set; }
    }

    public class AddJobResult
    {
        public bool state { get; set; }
        public string msg { get; set; }
        /// <summary>The platform's number for the order or job.</summary>
        public string orderNo { get; set; }
    }
}

namespace LiYinPrint.Api
{
    public static class Query
    {
        public static Model.Printer GetPrinter(int printerId)
        {
            return Platform.Call<Model.Printer>("printer?printerId=" + printerId);
        }

        /// <summary>The printers whose name or address holds key, nearest to (lng, lat) first.</summary>
        public static List<Model.Printer> GetPrinters(string lng, string lat, string key = "")
        {
            return Platform.Call<List<Model.Printer>>($"printers?lng={Uri.EscapeDataString(lng ?? "")}&lat={Uri.EscapeDataString(lat ?? "")}&key={Uri.EscapeDataString(key ?? "")}");
        }

        public static Model.PrinterSetting GetPrinterSetting(int printerId)
        {
            return Platform.Call<Model.PrinterSetting>("setting?printerId=" + printerId);
        }

        /// <summary>Price of one sheet in fen; 0 when the printer has no price for these settings.</summary>
        public static int GetPrinterPrice(int printingid, int printerId, string colour, string pageType, string duplex)
        {
            var reply = Platform.Call<Dictionary<string, int>>($"price?printingid={printingid}&printerId={printerId}&colour={Uri.EscapeDataString(colour ?? "")}&page={Uri.EscapeDataString(pageType ?? "")}&duplex={Uri.EscapeDataString(duplex ?? "")}");
            return reply != null && reply.TryGetValue("price", out var price) ? price : 0;
        }
    }

    public static class Print
    {
        public static Model.AddJobResult CreateOrder(int printingid, int printerId, string unionId, string appId, string orderNo,
            int state, int pages, int fileCount, int money, int couponId, int couponMoney, int payMoney, int orderType,
            string ext1, string ext2, string ext3, string ext4, int ext5)
        {
            return Platform.Call<Model.AddJobResult>("order", new { printingid, printerId, unionId, appId, orderNo, state, pages, fileCount, money, couponId, couponMoney, payMoney, orderType, ext1, ext2, ext3, ext4, ext5 })
                ?? new Model.AddJobResult { state = false, msg = "打印平台无法访问" };
        }

        public static Model.AddJobResult AddJob(int printingid, int printerId, string appId, string orderNo, string fileName,
            string ext1, string ext2, string ext3, string colour, string pageType, string direction, string duplex, int multi,
            int filePages, int startPage, int endPage, int copies, int printPages, int price, int money, int payType,
            string payTime, string fileUrl)
        {
            return Platform.Call<Model.AddJobResult>("job", new { printingid, printerId, appId, orderNo, fileName, ext1, ext2, ext3, colour, pageType, direction, duplex, multi, filePages, startPage, endPage, copies, printPages, price, money, payType, payTime, fileUrl })
                ?? new Model.AddJobResult { state = false, msg = "打印平台无法访问" };
        }
    }
}
