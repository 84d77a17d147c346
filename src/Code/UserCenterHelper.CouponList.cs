/*
 * Fetches a user's coupons from a remote coupon service and turns them into NewCouponInfo objects.
 * The user's unionId and the class-level key are posted as JSON. The response body is parsed
 * dynamically, and each entry's fields are copied and reformatted for display. Any failure gives
 * null rather than an empty list.
 */
using App.Utils;
using CsharpHttpHelper;
using LiYinPrint;
using Newtonsoft.Json;
using PublicCommand;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Drawing;
using System.Web.Mvc;
using Codeplex.Data;
using Senparc.Weixin.MP;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取此用户的优惠券列表
        /// </summary>
        /// <param name="unionId"></param>
        /// <returns></returns>
        public static List<NewCouponInfo> GetNewCouponInfoList(string unionId)
        {
            // The shared key field of the partial class is sent with every request next to the
            // caller's unionId.
            var data = new
            {
                key = key,
                unionId = unionId
            };
            var json = DynamicJson.Serialize(data);
            var httpHelper = new HttpHelper();
            var httpItem = new HttpItem
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/userCouponList",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = json,
                Expect100Continue = false
            };
            // GetHtml sends the POST synchronously and hands back the status code and the raw
            // response body together.
            var result = httpHelper.GetHtml(httpItem);
            // When the shared debug flag is 1, the raw response and the posted JSON are logged
            // before any check, so failed calls are recorded too.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[获取用户所有新优惠券列表]" + result.Html + "[请求]" + httpItem.Postdata);
            }
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            var json1 = result.Html.Trim();
            var model = DynamicJson.Parse(json1);
            // The errno() and data() calls test whether those members exist before they are read,
            // so a body missing either one falls through to null.
            if (model.errno() && model.errno == 0 && model.data())
            {
                //获得拥有的优惠券列表 
                var list = new List<NewCouponInfo>();
                foreach (var item in model.data)
                {
                    // Money values are integers in cents with a two-decimal string beside them,
                    // for example satisfymoney 1500 gives "15.00". Any colour other than 4001, and
                    // any duplex other than 2001, maps to the second label.
                    list.Add(new NewCouponInfo()
                    {
                        Id = (int)item.id,
                        CouponName = item.couponname.ToString(),
                        CouponUseCondition = item.couponusecondition.ToString(),
                        CouponTimeStart = item.coupontimestart.ToString(),
                        CouponTimeEnd = item.coupontimeend.ToString(),
                        SatisfyMoney = (int)item.satisfymoney,
                        SatisfyMoneyStr = ((decimal)item.satisfymoney / 100).ToString("F2"),
                        ReductionMoney = (int)item.reductionmoney,
                        ReductionMoneyStr = ((decimal)item.reductionmoney / 100).ToString("F2"),
                        PrintingId = (int)item.printingid,
                        UseMode = (int)item.usemode,
                        UseModeStr = GetUseModelName((int)item.usemode),
                        UseType = (int)item.usetype,
                        ObtainSource = (int)item.obtainsource,
                        State = (int)item.state,
                        MediaType = (int)item.mediatype == 1001 ? "普通纸" : "",
                        PageSize = PageSizeChangeCode(item.pagesize.ToString()),
                        Color = (int)item.colour == 4001 ? "黑白" : "彩色",
                        Duplex = (int)item.duplex == 2001 ? "单面" : "双面",
                        GivePaperCount = (int)item.givepapercount,
                        Memo = item.memo.ToString(),
                        Type = (int)item.type,
                    });
                }
                return list;
            }
            // Also reached when errno is non-zero.
            return null;
        }
    }
}
