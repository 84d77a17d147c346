// Stands in for CsharpHttpHelper (not served): `new HttpHelper().GetHtml(HttpItem)` sends one HTTP
// request with HttpWebRequest (so the proxy set in Web.config applies) and answers an HttpResult.
// It never throws: an answer with an error status fills the result like any other, and a failure
// with no answer leaves StatusCode 0 and puts the exception's message in Html.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CsharpHttpHelper
{
    public class HttpItem
    {
        public string URL { get; set; }
        public string Method { get; set; } = "GET";
        public string ContentType { get; set; } = "text/html";
        public string Postdata { get; set; }
        // Encoding of Postdata; Encoding.Default when not set.
        public Encoding PostEncoding { get; set; }
        // Encoding of the answer; the answer's charset (else UTF-8) when not set.
        public Encoding Encoding { get; set; }
        public bool Expect100Continue { get; set; } = true;
    }

    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Html { get; set; }
    }

    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            var result = new HttpResult();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(item.URL);
                request.Method = item.Method.Trim().ToUpperInvariant();
                request.ContentType = item.ContentType;
                request.ServicePoint.Expect100Continue = item.Expect100Continue;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (!string.IsNullOrEmpty(item.Postdata) && request.Method != "GET" && request.Method != "HEAD")
                {
                    var body = (item.PostEncoding ?? Encoding.Default).GetBytes(item.Postdata);
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse()) Fill(result, response, item);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response) Fill(result, response, item);
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
            }
            return result;
        }

        static void Fill(HttpResult result, HttpWebResponse response, HttpItem item)
        {
            result.StatusCode = response.StatusCode;
            var body = new MemoryStream();
            using (var stream = response.GetResponseStream()) stream.CopyTo(body);
            var encoding = item.Encoding;
            if (encoding == null && !string.IsNullOrEmpty(response.CharacterSet))
                try { encoding = Encoding.GetEncoding(response.CharacterSet.Trim('"')); } catch (ArgumentException) { }
            result.Html = (encoding ?? Encoding.UTF8).GetString(body.ToArray());
        }
    }
}
