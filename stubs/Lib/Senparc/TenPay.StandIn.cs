// STAND-IN for the WeChat Pay server calls of Senparc.Weixin.TenPay (not served). Nothing leaves this
// machine; each signed request is recorded in ~/App_Data/WeixinStandIn.log.
// Unified order: answers SUCCESS with a new prepay_id (signed with the merchant key); the order stays
// unpaid. Only a correctly signed payment notice posted to the project's own notify action marks it
// paid. Payout (Transfers): answers result_code FAIL (err_code NO_AUTH): nothing is paid out.
using System;
using System.Collections.Generic;

namespace Senparc.Weixin.TenPay.V3
{
    public class UnifiedorderResult
    {
        public string return_code { get; set; }
        public string result_code { get; set; }
        public string return_msg { get; set; }
        public string prepay_id { get; set; }
        public string sign { get; set; }
    }

    public class TransfersResult
    {
        public string result_code { get; set; }
        public string err_code { get; set; }
        public string err_code_des { get; set; }
    }

    public static partial class TenPayV3
    {
        public static UnifiedorderResult Unifiedorder(TenPayV3UnifiedorderRequestData dataInfo, int timeOut = 10000)
        {
            StandInLog.Record("TenPayV3.Unifiedorder", dataInfo.Parameters);
            var answer = TenPayV3Util.Signed(new Dictionary<string, string>
            {
                ["return_code"] = "SUCCESS", ["result_code"] = "SUCCESS",
                ["prepay_id"] = "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 16)
            }, dataInfo.Key);
            return new UnifiedorderResult { return_code = answer["return_code"], result_code = answer["result_code"], prepay_id = answer["prepay_id"], sign = answer["sign"] };
        }

        public static TransfersResult Transfers(object serviceProviderOrNull, TenPayV3TransfersRequestData dataInfo, string cert, string certPassword, int timeOut = 10000)
        {
            StandInLog.Record("TenPayV3.Transfers", dataInfo.Parameters);
            return new TransfersResult { result_code = "FAIL", err_code = "NO_AUTH", err_code_des = "本机替身不付款（stand-in: nothing is paid out）" };
        }
    }
}
