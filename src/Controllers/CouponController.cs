/*
 * Lets a logged-in WeChat user claim a print coupon by scanning a campaign code. ActivityCoupon
 * checks that the session's OpenId follows the official account. It then copies the web_coupontype
 * whose code matches the route id into a new web_usercoupon row and redirects to
 * ActivityCouponSuccess, which looks up the same code again to render the coupon. The route id
 * acts both as the campaign key and as the stored CouponNo. Failures redirect to
 * /Error/ActivityCoupon with the message carried in the path.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Context;
using SharePint.Code;
using Senparc.Weixin.MP;
using Newtonsoft.Json;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.Entities;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.Entities.Menu;
using Senparc.Weixin.MP.Entities.Request;
using Senparc.Weixin.MP.Containers;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using Senparc.Weixin.MP.AdvancedAPIs.QrCode;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.CommonAPIs;
using Senparc.Weixin;
using System.Net.Http;
using Senparc.Weixin.TenPay.V3;
using Senparc.Weixin.TenPay;
using System.Security.Cryptography;
namespace SharePint.Controllers
{
    public class CouponController : Controller
    {

        /// <summary>
        /// These settings are read once, when the type is first initialised, from the ConfigHelper
        /// keys shown.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");//微信平台AppId
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");//微信平台AppSecret
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");//微信平台WxMchid

        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");
       
        /// <summary>
        /// 活动扫码领取打印券
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityCoupon(string id)
        {
            //检查登录状况
            SharePint.Code.PubVar.UserLoginState("/Coupon/ActivityCoupon/" +id);

            // Fetches an access token for WxAppId through the Senparc container, which
            // UserApi.Info needs in order to query the user.
            var wxAccount = Senparc.Weixin.MP.Containers.AccessTokenContainer.GetAccessToken(CouponController.WxAppId);
            var wxUser = Senparc.Weixin.MP.AdvancedAPIs.UserApi.Info(wxAccount, SharePint.Code.SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            // A subscribe value of 0 means the user does not follow the account, so the default
            // view is rendered and no coupon is granted.
            if (wxUser.subscribe == 0)
            {
                return View();
            }

            using (var db = new SPContext())
            {
                //获取当前登录用户信息
                var userinfo =PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

                var coupon = db.web_coupontype.FirstOrDefault(m => m.code == id);
                if (coupon != null)
                {
                    // Allows one claim per user per campaign code: any existing row with this user
                    // and CouponNo sends the user to the error page.
                    int cou = db.web_usercoupon.Count(m => m.UerId == userinfo.Id && m.CouponNo == id);
                    if (cou > 0)
                    {
                        return Redirect("/Error/ActivityCoupon/本次活动您已参加并领取了打印券");
                    }
                    // Expiry comes from the coupon type's validity period: claimed now with
                    // validday 7, ValidTime is now plus 7 days. The pagers value becomes PrintSum,
                    // and the coupon type Id becomes ActivityId.
                    db.web_usercoupon.Add(new web_usercoupon()
                    {
                        UerId = userinfo.Id,
                        CouponId = 0,
                        GetTime = DateTime.Now,
                        ValidTime = DateTime.Now.AddDays(coupon.validday),
                        IsRelation = 0,
                        IsUsed = 0,
                        PrintSum = coupon.pagers,
                        Instroduce = coupon.name,
                        GroupId = 0,
                        PrivilegeId = 0,
                        IsLimit = 0,
                        CouponNo = coupon.code,
                        ValidDay = coupon.validday,
                        ActivityId = coupon.Id
                    });
                    // SaveChanges returns the number of written entries, so a result of 0 counts
                    // as a failed claim.
                    int intSave = db.SaveChanges();
                    if (intSave > 0)
                    {
                        return Redirect("/Coupon/ActivityCouponSuccess/" +id);
                    }else
                    {
                        return Redirect("/Error/ActivityCoupon/领取失败，请重新扫码领取！");
                    }
                }
                else
                {
                    // When no coupon type has this code, the campaign is treated as ended.
                    return Redirect("/Error/ActivityCoupon/本次打印券扫码领取活动已结束");
                }
            }
        }


        /// <summary>
        /// Only checks that the code exists; it does not check login or whether this user actually
        /// claimed it.
        /// </summary>
        public ActionResult ActivityCouponSuccess(string id)
        {
            using (var db = new SPContext())
            {
                var coupon = db.web_coupontype.FirstOrDefault(m => m.code == id);
                if (coupon != null)
                {
                    return View(coupon);
                }else
                {
                    return Redirect("/Error/ActivityCoupon/打印券对应活动不存在");
                }
            }

        }
    }
}
