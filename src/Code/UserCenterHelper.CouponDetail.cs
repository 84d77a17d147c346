/*
 * Fetches one user coupon from a remote coupon service by its id and maps the reply into a
 * NewCouponInfo. It posts the shared key and the id as JSON, optionally logs the raw reply, and
 * only builds the result when both the HTTP status and the reply's own error code show success.
 * Otherwise the caller gets null.
 */
using System.Web;
using PublicCommand;
using Codeplex.Data;
using CsharpHttpHelper;
using PagedList;
using System.Text;
using System;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.CommonAPIs;
using System.Data.SqlClient;
using Senparc.Weixin.MP.Entities;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        public static NewCouponInfo GetUserNewCouponInfo(int cid)
        {
            var node = new
            {
                key = key,
                id = cid
            };

            string url = "http://api.couponservice.example/platform-framework/api/coupon/getUserCouponInfo";
            HttpHelper obj = new HttpHelper();
            // The body is a JSON object with exactly two fields, key and id, sent as UTF-8 with
            // the Expect: 100-continue header turned off.
            HttpItem item = new HttpItem()
            {
                URL = url,
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType="application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(node),
                Expect100Continue = false
            };
            HttpResult result = obj.GetHtml(item);
            // The raw reply is logged together with the requested id only when debug equals 1.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"[获取用户新优惠券信息]{result.Html}[请求]id={cid}");
            }
            // Any non-200 status returns null before the body is parsed.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            dynamic json = DynamicJson.Parse(result.Html.Trim());
            // With DynamicJson, errno() and data() test whether the member exists. A reply missing
            // errno or data, or with a nonzero errno, falls through to the null return.
            if (json.errno() && json.errno == 0 && json.data())
            {
                var data = json.data;
                // Money amounts arrive as integers and are also formatted divided by 100 with two
                // decimals, so 1500 becomes "15.00". The colour and duplex codes fall back to the
                // second label for any value other than the one they check.
                return new NewCouponInfo
                {
                    Id = (int)data.id,
                    CouponName = data.couponname.ToString(),
                    CouponUseCondition = data.couponusecondition.ToString(),
                    CouponTimeStart = data.coupontimestart.ToString(),
                    CouponTimeEnd = data.coupontimeend.ToString(),
                    SatisfyMoney = (int)data.satisfymoney,
                    SatisfyMoneyStr = ((decimal)data.satisfymoney / 100).ToString("F2"),
                    ReductionMoney = (int)data.reductionmoney,
                    ReductionMoneyStr =((decimal)data.reductionmoney/100).ToString("F2"),
                    PrintingId = (int)data.printingid,
                    UseMode = (int)data.usemode,
                    UseModeStr = GetUseModelName((int)data.usemode),
                    UseType = (int)data.usetype,
                    ObtainSource = (int)data.obtainsource,
                    State = (int)data.state,
                    MediaType = (int)data.mediatype == 1001 ? "普通纸" : "",
                    PageSize = PageSizeChangeCode(data.pagesize.ToString()),
                    Color = (int)data.colour == 4001 ? "黑白" : "彩色",
                    Duplex = (int)data.duplex == 2001 ? "单面" : "双面",
                    GivePaperCount = (int)data.givepapercount,
                    Memo = data.memo.ToString(),
                    Type = (int)data.type
                };
            }
            return null;

        }

    }
}
