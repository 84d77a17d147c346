using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Linq;
using SharePint.Code.PublicCommand;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// Starts the program as start.sh does, on free ports, once for all the tests of the collection.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string BaseUrl;
        /// <summary>The stand-in server of the outside services (stubs/Server/standin.py): its admin paths seed and read its state.</summary>
        public readonly string StandinUrl;
        private readonly Process process;

        public SiteFixture()
        {
            // A fresh database: start.sh makes src/App_Data/SharePint.db again from schema.sql.
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "src", "App_Data"), "SharePint.db*"))
                File.Delete(file);
            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            int standinPort = FreePort();
            StandinUrl = "http://127.0.0.1:" + standinPort;
            var info = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["PORT"] = port.ToString();
            info.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            info.EnvironmentVariables["SKIP_BUILD"] = "1";
            info.EnvironmentVariables["STANDIN_PORT"] = standinPort.ToString();
            string standinDir = Path.Combine(Path.GetTempPath(), "sharepint-standin-" + standinPort);
            if (Directory.Exists(standinDir)) Directory.Delete(standinDir, true);
            info.EnvironmentVariables["STANDIN_DIR"] = standinDir;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitUntilServing();
        }

        /// <summary>A client that keeps its own cookies (the session) and does not follow redirects.</summary>
        public HttpClient NewClient()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false, UseProxy = false };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        /// <summary>
        /// A client signed in to the Manager back office, by default as the seeded admin (README):
        /// the captcha is read from its cookie with the project's own Encrypt.
        /// </summary>
        public HttpClient SignInAdmin(string name = "administrator", string password = "admin123")
        {
            var client = NewClient();
            var captcha = client.GetAsync("/Manager/Admin/GetVerificationCode").Result;
            string cookie = captcha.Headers.GetValues("Set-Cookie").First(c => c.StartsWith("yzmcode="));
            string code = Encrypt.CreateInstance().DecryptDES(cookie.Substring(8).Split(';')[0]);
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "loginnametxt", name }, { "loginpwdtxt", password }, { "logincodetxt", code }
            });
            string answer = client.PostAsync("/Manager/Admin/Validatalogin", form).Result.Content.ReadAsStringAsync().Result;
            if (!answer.Contains("\"state\":true")) throw new InvalidOperationException("sign-in refused: " + answer);
            return client;
        }

        /// <summary>
        /// A client signed in as a front user through the WeChat sign-in stand-in: the callback gets
        /// code = openid|nickname|1 (0: does not follow the account) and the state the code checks.
        /// </summary>
        public HttpClient SignInUser(string openId, string nickname = "tester", bool follows = true)
        {
            var client = NewClient();
            string code = Uri.EscapeDataString(openId + "|" + nickname + "|" + (follows ? "1" : "0"));
            var answer = client.GetAsync("/User/BaseCallback?code=" + code + "&state=Torrevan").Result;
            string to = answer.Headers.Location?.ToString() ?? "";
            if (answer.StatusCode != HttpStatusCode.Found || to.StartsWith("/Error"))
                throw new InvalidOperationException("sign-in refused: " + answer.StatusCode + " " + to);
            return client;
        }

        /// <summary>Runs SQL on the site's database (rows a tester would enter, or a check); answers the rows read.</summary>
        public List<object[]> Sql(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(Root, "src", "App_Data", "SharePint.db") + ";Journal Mode=WAL"))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < args.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>WeChat Pay's MD5 signature of the values with the merchant key (wxPay_Key in src/Web.config).</summary>
        public static string PayMd5Sign(IDictionary<string, string> values)
        {
            string text = string.Join("&", values.Where(v => v.Value != "").OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => v.Key + "=" + v.Value)) + "&key=localtestpaykey0123456789abcdef0";
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        /// <summary>Posts WeChat Pay's payment notice for the order to a notify action, signed as WeChat Pay signs it (or wrongly), with the payment's result.</summary>
        public string PayNotice(string path, string orderNo, bool signed = true, string result = "SUCCESS")
        {
            var values = new Dictionary<string, string>
            {
                ["appid"] = "wxlocaltestappid", ["mch_id"] = "1900000001", ["nonce_str"] = Guid.NewGuid().ToString("N"),
                ["out_trade_no"] = orderNo, ["result_code"] = result, ["return_code"] = "SUCCESS", ["total_fee"] = "1", ["transaction_id"] = "4200000001"
            };
            values["sign"] = signed ? PayMd5Sign(values) : new string('0', 32);
            string xml = "<xml>" + string.Concat(values.Select(v => $"<{v.Key}><![CDATA[{v.Value}]]></{v.Key}>")) + "</xml>";
            using (var client = NewClient())
                return client.PostAsync(path, new StringContent(xml, System.Text.Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a form of name/value pairs; answers the body.</summary>
        public static string Post(HttpClient c, string url, params object[] kv) =>
            c.PostAsync(url, new FormUrlEncodedContent(Enumerable.Range(0, kv.Length / 2)
                .Select(i => new KeyValuePair<string, string>((string)kv[2 * i], kv[2 * i + 1].ToString())))).Result.Content.ReadAsStringAsync().Result;

        /// <summary>GETs a page that must answer 200; answers the body.</summary>
        public static string Get(HttpClient c, string url)
        {
            var response = c.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private void WaitUntilServing()
        {
            using (var client = NewClient())
            {
                for (int i = 0; i < 240; i++)
                {
                    if (process.HasExited)
                        throw new InvalidOperationException("start.sh ended with code " + process.ExitCode);
                    try
                    {
                        var r = client.GetAsync("/Error/Index/ready").Result;
                        if (r.StatusCode == HttpStatusCode.OK) return;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(500);
                }
            }
            throw new TimeoutException("the program did not start");
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "start.sh"))) dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            // start.sh stops nginx and the FastCGI server when it is told to end.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(20000);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
