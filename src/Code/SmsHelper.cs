/*
 * Sends a verification code by SMS through the cloud SMS SDK and reads the region, credentials,
 * endpoint, sign name and template from configuration on every call. It returns true only when the
 * response code is OK. A ClientException is logged under the SMS error category with the phone
 * number and reported as false.
 */
using System;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using SharePint.Code.PublicCommand;

namespace SharePint.Code
{
    /// <summary>
    /// 阿里云短信验证码（dx* 设置）
    /// </summary>
    public class SmsHelper
    {
        public static bool SendSms(string phone, string code)
        {
            string region = ConfigHelper.GetConfigString("dxRegionIdForPop");
            IClientProfile profile = DefaultProfile.GetProfile(region, ConfigHelper.GetConfigString("dxAccessId"), ConfigHelper.GetConfigString("dxAccessSecret"));
            // The product domain is registered for the region before the client is built from the
            // profile.
            DefaultProfile.AddEndpoint(region, region, ConfigHelper.GetConfigString("dxProduct"), ConfigHelper.GetConfigString("dxDomain"));
            IAcsClient client = new DefaultAcsClient(profile);
            // The template parameter is built by concatenation, so code 4821 gives
            // {"code":"4821"}.
            SendSmsRequest request = new SendSmsRequest
            {
                PhoneNumbers = phone,
                SignName = ConfigHelper.GetConfigString("dxSignName"),
                TemplateCode = ConfigHelper.GetConfigString("dxTemplateCode"),
                TemplateParam = "{\"code\":\"" + code + "\"}"
            };
            try
            {
                return client.GetAcsResponse(request).Code == "OK";
            }
            catch (ClientException ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.短信接口错误, $"【手机号码:{phone}】：{ex}");
                return false;
            }
        }
    }
}
