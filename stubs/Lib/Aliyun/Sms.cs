// Stands in for the Aliyun SDK's SMS sending (aliyun-net-sdk-core and -dysmsapi, not served):
// profile, endpoint, client and SendSmsRequest/Response. The message goes to the SMS gateway
// stand-in in stubs/Server/standin.py (POST http://<product domain>/SendSms through the site's
// proxy setting), which records the phone number and template parameters in its state (table
// "sms") and in App_Data/standin/sms.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Newtonsoft.Json;

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
        string AccessKeyId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        internal static readonly Dictionary<string, string> Domains = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string RegionId { get; private set; }
        public string AccessKeyId { get; private set; }

        public static IClientProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            // The secret is dropped and nothing is signed, unlike the Aliyun SDK, which keeps the
            // secret to sign each request.
            return new DefaultProfile { RegionId = regionId, AccessKeyId = accessKeyId };
        }

        /// <summary>Names the domain that serves a product.</summary>
        public static void AddEndpoint(string endpointName, string regionId, string product, string domain)
        {
            // endpointName and regionId are ignored, so one domain serves a product in every
            // region, whereas the Aliyun SDK records the endpoint for the given region.
            lock (Domains) Domains[product] = domain;
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public string ErrorCode { get; }

        public ClientException(string errorCode, string errorMessage, Exception inner = null) : base(errorMessage, inner)
        {
            ErrorCode = errorCode;
        }
    }
}

namespace Aliyun.Acs.Core
{
    public interface IAcsClient
    {
        SendSmsResponse GetAcsResponse(SendSmsRequest request);
    }

    public class DefaultAcsClient : IAcsClient
    {
        private readonly IClientProfile profile;

        public DefaultAcsClient(IClientProfile profile)
        {
            this.profile = profile;
        }

        public SendSmsResponse GetAcsResponse(SendSmsRequest request)
        {
            string domain;
            lock (DefaultProfile.Domains)
                if (!DefaultProfile.Domains.TryGetValue("Dysmsapi", out domain)) domain = "dysmsapi.aliyuncs.com";
            try
            {
                var web = (HttpWebRequest)WebRequest.Create("http://" + domain + "/SendSms");
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
                {
                    profile.RegionId, profile.AccessKeyId, request.PhoneNumbers, request.SignName, request.TemplateCode, request.TemplateParam
                }));
                web.Method = "POST";
                web.ContentType = "application/json";
                web.ContentLength = data.Length;
                using (var stream = web.GetRequestStream()) stream.Write(data, 0, data.Length);
                using (var response = web.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return JsonConvert.DeserializeObject<SendSmsResponse>(reader.ReadToEnd());
            }
            catch (WebException e)
            {
                throw new ClientException("SDK.ServerUnreachable", "Server unreachable: " + e.Message, e);
            }
        }
    }
}

namespace Aliyun.Acs.Dysmsapi.Model.V20170525
{
    public class SendSmsRequest
    {
        public string PhoneNumbers { get; set; }
        public string SignName { get; set; }
        public string TemplateCode { get; set; }
        /// <summary>JSON of the template's values, e.g. {"code":"123456"}.</summary>
        public string TemplateParam { get; set; }
    }

    public class SendSmsResponse
    {
        /// <summary>"OK" when sent.</summary>
        public string Code { get; set; }
        public string Message { get; set; }
        public string BizId { get; set; }
        public string RequestId { get; set; }
    }
}
