/*
 * Serves the user's personal pages: saved documents, downloads, income, wallet and withdrawals,
 * and buying a VIP membership. Page actions check the login and return views. The JSON actions
 * return either a block of HTML rows in msg or a data object in obj, and a not-logged-in message
 * otherwise. A withdrawal takes money off the stored Profit balance, records the request, then
 * asks WeChat Pay to transfer the money. A VIP purchase is saved as an unpaid order and a WeChat
 * Pay JSAPI order is created; the payment notification in VipBuy later marks it paid and starts a
 * three-month period.
 */
using LiYinPrint;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

// ReSharper disable once CheckNamespace
namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 我的文档收藏
        /// </summary>
        /// <returns></returns>
        public ActionResult MyWordCollection()
        {
            // Passes this page's own path to the login check before the session user is read.
            PubVar.UserLoginState("/Doc/MyWordCollection");
            using (var db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Only collection rows with CollectionType 1 are listed, newest Id first; the view
                // reads them from ViewBag.myWord.
                ViewBag.myWord = db.web_usercollection.Where(m => m.UerId == user.Id && m.CollectionType == 1).OrderByDescending(m => m.Id).ToList();
                return View();
            }
        }

        /// <summary>
        /// 我的下载
        /// </summary>
        /// <returns></returns>
        public ActionResult MyDown()
        {
            PubVar.UserLoginState("/Doc/MyDown");
            return View();
        }

        /// <summary>
        /// 获取我的下载数据
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public JsonResult GetMyDownData(int page = 1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (var db = new SPContext())
                {
                    // Pages ten at a time, newest purchase first. For example, page 3 gives
                    // Skip(20).Take(10), which is rows 21 to 30. Only BuyType 1 rows are included.
                    var resultbuy = db.web_userwordbuy.Where(m => m.UerId == user.Id && m.BuyType == 1).OrderByDescending(m => m.BugTime).Skip((page - 1) * 10).Take(10);
                    // resultbuy is still a query, so Any, the foreach loop and Count below each
                    // run it against the database.
                    if (resultbuy.Any())
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var item in resultbuy)
                        {
                            // Purchases whose document no longer resolves are skipped and add no
                            // HTML.
                            var wordModel = PubVar.GetWord(item.WordId);
                            if (wordModel != null)
                            {
                                //判断文件类型
                                string ext = "pdf";
                                if (!string.IsNullOrEmpty(wordModel.FileUrl))
                                {
                                    // The extension comes from the mapped file path, without the
                                    // dot and in lower case; it picks the icon image
                                    // /Assets/doc/image/filetype/{ext}.png. A file without an
                                    // extension gives an empty ext.
                                    ext = System.IO.Path.GetExtension(Server.MapPath(wordModel.FileUrl))?.TrimStart('.').ToLower();
                                }

                                // The client's toView gets 1 for PDF files and 0 for any other
                                // type. A document with no FileUrl counts as PDF.
                                int type = ext == "pdf" ? 1 : 0;
                                sb.Append(
                                    $"<div class=\"xiazaiwenjian\" onclick=\"toView({wordModel.Id},{type})\">" +
                                        "<div class=\"hui-fl tupian-1\">" +
                                            $"<img src=\"/Assets/doc/image/filetype/{ext}.png\" /></div>" +
                                        "<div class=\"hui-fl wenjian-1\">" +
                                            $"<div class=\"wenjian-2\">{HttpUtility.HtmlEncode(wordModel.Name ?? "印文已被删除")}</div" +
                                            $"><div class=\"shijian-2\">{item.BugTime:yyyy/MM/dd}</div></div></div>");
                            }
                        }
                        // obj is the number of purchase rows on this page (at most 10), counting
                        // any that were skipped for a missing document.
                        return Json(new JsonMsg { state = true, msg = sb.ToString(), obj = resultbuy.Count() });
                    }
                    return Json(new JsonMsg { state = false, msg = "暂无数据！" });
                }
            }
            return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
        }

        /// <summary>
        /// 我的收入
        /// </summary>
        /// <returns></returns>
        public ActionResult MyIncome()
        {
            PubVar.UserLoginState("/Doc/MyIncome");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        /// <summary>
        /// 获取我的收入数据
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public JsonResult GetMyIncomeData(int page = 1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (var db = new SPContext())
                {
                    // Same ten-per-page paging as the downloads list, ordered by AddTime with the
                    // newest first.
                    var userprofit = db.web_userprofit.Where(m => m.UerId == user.Id).OrderByDescending(m => m.AddTime).Skip((page - 1) * 10).Take(10);
                    if (userprofit.Any())
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var item in userprofit)
                        {
                            // Each income row looks up its document, so one page can run up to ten
                            // extra queries.
                            var word = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                            if (word != null)
                            {
                                // The amount is shown with a leading plus sign. The file name is
                                // HTML-encoded.
                                sb.Append(
                                    $"<div class=\"jilu\"><div class=\"shouyi-2\">{$"<p style=\"font-size: 1.2em;line-height: 20px;color: #f50000;\">+{item.DoBalance}</p>"}{$"<p style=\"font-size: 0.8em;line-height: 20px;color: #9E9E9E;\">{item.Introduce}</p>"}</div>" +
                                    $"<div class=\"shouyi-3\" style=\"max-width: 70%;\"><div>{HttpUtility.HtmlEncode(word.FileName)}</div>" +
                                    $"<div style=\"text-align: right;\">{item.AddTime:yyyy-MM-dd HH:mm}</div></div></div>");
                            }
                            else
                            {
                                // A missing document still produces a row, with a fixed "taken
                                // down" label in place of the file name.
                                sb.Append(
                                    $"<div class=\"jilu\"><div class=\"shouyi-2\">{$"<p style=\"font-size: 1.2em;line-height: 20px;color: #f50000;\">+{item.DoBalance}</p>"}{$"<p style=\"font-size: 0.8em;line-height: 20px;color: #9E9E9E;\">{item.Introduce}</p>"}</div><div class=\"shouyi-3\" class=\"shouyi-3\" style=\"max-width: 70%;\"><div>印文(已下架)</div>" +
                                    $"<div style=\"text-align: right;\">{item.AddTime:yyyy-MM-dd HH:mm}</div></div></div>");
                            }
                        }
                        // obj is the number of income rows on this page, at most 10.
                        return Json(new JsonMsg { state = true, msg = sb.ToString(), obj = userprofit.Count() });
                    }
                    return Json(new JsonMsg { state = false, msg = "暂无数据！" });
                }
            }
            return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
        }


        /// <summary>
        /// 我的钱包
        /// </summary>
        /// <returns></returns>
        public ActionResult MyProfit()
        {
            PubVar.UserLoginState("/Doc/MyProfit");
            using (var db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

                // Both totals are summed in memory after ToList. A user with no rows gets 0, shown
                // as "0.00". F2 rounds to two decimals, so 12.5 shows as "12.50".
                Decimal sumprofit = db.web_userprofit.Where(m => m.UerId == user.Id).ToList().Sum(m => m.DoBalance);
                ViewBag.all = sumprofit.ToString("F2");

                // Total of all withdrawal requests, whatever their Flag.
                Decimal widthprofit = db.web_userwithdraw.Where(m => m.UerId == user.Id).ToList().Sum(m => m.DoBalance);
                ViewBag.withdrow = widthprofit.ToString("F2");

                return View(user);
            }
        }

        /// <summary>
        /// 获取钱包信息
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMyProfitInfo()
        {
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // profit is the user's current balance as stored on the user record. profitsum
                    // and widthdowsum are all-time totals computed as in MyProfit.
                    var profit = user.Profit.ToString("F2");

                    Decimal sumprofit = db.web_userprofit.Where(m => m.UerId == user.Id).ToList().Sum(m => m.DoBalance);
                    var profitsum = sumprofit.ToString("F2");

                    Decimal widthprofit = db.web_userwithdraw.Where(m => m.UerId == user.Id).ToList().Sum(m => m.DoBalance);
                    var widthdowsum = widthprofit.ToString("F2");

                    var result = new { profit, profitsum, widthdowsum };
                    return Json(new JsonMsg { state = true, msg = "信息获取成功！", obj = result });
                }
            }
            return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
        }

        /// <summary>
        /// 获取我的提现
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public JsonResult GetMyProfitData(int page = 1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (var db = new SPContext())
                {
                    // Withdrawal history in pages of ten, newest first, in the same paging scheme
                    // as the other lists.
                    var widthdrow = db.web_userwithdraw.Where(m => m.UerId == user.Id).OrderByDescending(m => m.AddTime).Skip((page - 1) * 10).Take(10);
                    if (widthdrow.Any())
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var item in widthdrow)
                        {
                            sb.Append("<li class=\"ui-border-t\">" +
                                          $"<div class=\"ui-list-info ms\"><p class=\"ui-nowrap\">{item.AddTime:yyyy-MM-dd HH:mm}</p></div>" +
                                          $"<div class=\"ui-list-info ms\"><p class=\"ui-nowrap\">{PubVar.WithdrawType(item.Flag)}</p></div>" +
                                          $"<div class=\"ui-list-info ms\"><p class=\"ui-nowrap\">{item.DoBalance}</p></div>" +
                                          $"<div class=\"ui-list-info ms\"><p class=\"ui-nowrap\">{item.Poundage}</p></div></li>");
                        }
                        return Json(new JsonMsg { state = true, msg = sb.ToString(), obj = widthdrow.Count() });
                    }
                    return Json(new JsonMsg { state = false, msg = "暂无数据！" });
                }
            }
            return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
        }



        /// <summary>
        /// 钱包提现
        /// </summary>
        /// <param name="xmoney"></param>
        /// <returns></returns>
        public JsonResult MyProfitWithDraw(Decimal xmoney)
        {
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    // Loads the user through this context, not through PubVar.GetLoginUser, so the
                    // change to Profit is tracked and saved by db.SaveChanges.
                    var wxopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == wxopenid);
                    if (user != null)
                    {
                        // Requests below 2 are rejected before the balance is checked.
                        if (xmoney < 2)
                        {
                            return Json(new JsonMsg { state = false, msg = "提现金额不小于2元！" });
                        }
                        else
                        {
                            // The amount may be any value up to and including the current Profit.
                            if (user.Profit >= xmoney)
                            {
                                //计算手续费
                                int rare = 0;   //比例
                                decimal drare; //金额

                                try
                                {
                                    // The fee percentage comes from setting 10012 when it parses
                                    // as an int. If the setting is empty or not an integer, rare
                                    // stays 0 and the fee is 0. The catch block uses 6 only when
                                    // an exception is thrown. Example: xmoney 100 with setting "6"
                                    // gives drare 6, so 94 arrives.
                                    string setting = PubVar.GetSetting(10012); //获取手续费比例
                                    if (!string.IsNullOrEmpty(setting) && setting.IsInt())
                                    {
                                        rare = int.Parse(setting);
                                    }
                                    drare = xmoney * rare / 100;
                                }
                                catch (Exception)
                                {
                                    rare = 6;//手续费比例
                                    drare = xmoney * rare / 100;//手续费
                                }

                                // The balance is reduced and saved first; the withdrawal record is
                                // only written if this save reports changes.
                                user.Profit = user.Profit - xmoney;
                                if (db.SaveChanges() > 0)
                                {
                                    // Profit is already reduced here, so adding xmoney back gives
                                    // the balance before the request. Example: Profit 50 and
                                    // xmoney 20 give StartBalance 50 and EndBalance 30. The order
                                    // number is SY, a yyMMddHHmmss timestamp and four random
                                    // characters.
                                    var widthdrow = new web_userwithdraw
                                    {
                                        UerId = user.Id,
                                        DoBalance = xmoney,
                                        Poundage = drare,
                                        ArrivalBalance = xmoney - drare,
                                        StartBalance = user.Profit + xmoney,
                                        EndBalance = user.Profit,
                                        Flag = 0,
                                        Introduce = "用户收益提现",
                                        AddTime = DateTime.Now,
                                        OrderNo = $"SY{DateTime.Now:yyMMddHHmmss}{Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4)}"
                                    };
                                    db.web_userwithdraw.Add(widthdrow);
                                    if (db.SaveChanges() > 0)
                                    {
                                        #region 提交打款
                                        // The transfer goes to the user's OpenId for
                                        // ArrivalBalance (the amount after the fee), with NO_CHECK
                                        // as the name-check option.
                                        var requestData = new Senparc.Weixin.TenPay.V3.TenPayV3TransfersRequestData(
                                          WxAppId,
                                          WxMchid,
                                          "",
                                          Senparc.Weixin.MP.Helpers.JSSDKHelper.GetNoncestr(),
                                          widthdrow.OrderNo,
                                          user.OpenId,
                                          WxPayKey,
                                          "NO_CHECK",
                                          "",
                                          widthdrow.ArrivalBalance,
                                          widthdrow.Introduce,
                                          StringHelper.GetIP2()
                                          );
                                        //证书路径
                                        var dir = Server.MapPath("~/Config/apiclient_cert.p12");
                                        //发送
                                        var result = Senparc.Weixin.TenPay.V3.TenPayV3.Transfers(null, requestData, dir, Wxsslcertpassword);
                                        // Only a SUCCESS result_code moves the record to Flag 1.
                                        if (result.result_code == "SUCCESS")
                                        {
                                            widthdrow.Flag = 1;
                                            db.SaveChanges();
                                            return Json(new JsonMsg { state = true, msg = "提现成功" });
                                        }
                                        else
                                        {
                                            // On any other result the error code and description
                                            // are logged. The record stays at Flag 0, the balance
                                            // stays reduced, and the caller still gets state true
                                            // with a message that staff will review the payout.
                                            FileCommand.CreateInstance().WriteLog(ErrorType.其他,
                                                $"【用户收益提现】【{widthdrow.OrderNo}】【{result.err_code}】{result.err_code_des}"
                                                );
                                            return Json(new JsonMsg { state = true, msg = "提交成功，请等待工作人员审核打款" });
                                        }
                                        #endregion 提交打款
                                    }
                                    // Reached when the withdrawal record could not be saved; by
                                    // then the Profit deduction has already been saved.
                                    return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                                }
                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "提现金额不能大当前收益金额！" });
                            }
                        }
                    }
                    // Reached when no user matches the session OpenId.
                    return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                }
            }
            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
        }

        /// <summary>
        /// 我的小助手
        /// </summary>
        /// <returns></returns>
        public ActionResult MyHelperInfo()
        {
            // Returns the view without calling the login check that the other pages call.
            return View();
        }


        /// <summary>
        /// 购买VIP
        /// </summary>
        /// <returns></returns>
        public ActionResult BuyVip()
        {
            PubVar.UserLoginState("/Doc/BuyVip");
            // The view gets the session user as its model.
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        /// <summary>
        /// 创建VIP支付订单
        /// </summary>
        /// <returns></returns>
        public JsonResult PayVip(int school, int college, int profession)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                if (user != null)
                {
                    DateTime dt = DateTime.Now;
                    // The user counts as an active VIP when a paid order (payState 1) covers the
                    // current time. In that case no new order is created.
                    if (db.web_user_buyvip.Any(m => m.userId == user.Id && m.startTime <= dt && m.endTime >= dt && m.payState == 1))
                    {
                        return Json(new JsonMsg { state = false, msg = "您的VIP会员账户已开通！" });
                    }

                    // The order starts unpaid, with startTime, endTime and payTime all set to now;
                    // VipBuy replaces them when payment is confirmed. The fixed money value 490 is
                    // also the amount sent in the payment order. The order number is VIP, the user
                    // Id and a yyMMddHHmmss timestamp.
                    var model = new web_user_buyvip()
                    {
                        userId = user.Id,
                        money = 490,
                        schoolId = school,
                        collegeId = college,
                        professionId = profession,
                        startTime = DateTime.Now,
                        endTime = DateTime.Now,
                        creatTime = DateTime.Now,
                        payState = 0,
                        payTime = DateTime.Now,
                        orderNo = $"VIP{user.Id}{DateTime.Now:yyMMddHHmmss}"
                    };
                    db.web_user_buyvip.Add(model);
                    if (db.SaveChanges() > 0)
                    {
                        try
                        {
                            var timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp(); //时间戳
                            var nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr(); //随机码
                            var xdata = new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(
                                WxAppId,
                                WxMchid,
                                "VIP会员购买",
                                model.orderNo,
                                model.money,
                                Request.UserHostAddress,
                                VipNotifyUrl,
                                Senparc.Weixin.TenPay.TenPayV3Type.JSAPI,
                                user.OpenId,
                                WxPayKey,
                                nonceStr
                                );
                            var result =
                                Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(xdata);
                            // A missing prepay_id is turned into an exception so the catch block
                            // below logs return_msg and reports failure. The saved unpaid order
                            // remains.
                            if (string.IsNullOrEmpty(result.prepay_id))
                                throw new InvalidOperationException(result.return_msg);
                            var prepay_id = string.Format("prepay_id={0}", result.prepay_id);

                            // Fields the browser needs to start a JSAPI payment. paySign is
                            // computed from the same appId, timestamp, nonce and package string,
                            // so these values must be sent unchanged.
                            var data = new
                            {
                                appId = WxAppId,
                                timeStamp = timeStamp,
                                nonceStr = nonceStr,
                                Package = prepay_id,
                                paySign = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, prepay_id, WxPayKey)
                            };

                            return Json(new JsonMsg { state = true, msg = "支付订单创建成功", obj = data });
                        }
                        catch (Exception ex)
                        {
                            FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【VIP会员购买:{model.id}】：" + ex);
                            return Json(new JsonMsg { state = false, msg = "创建支付订单失败" });
                        }
                    }
                    return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                }
                return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }
        }


        /// <summary>
        /// VIP购买回调地址
        /// </summary>
        public void VipBuy()
        {
            string res;
            // Handles the payment notification for VIP orders. The reply is always an XML
            // return_code/return_msg document.
            var resHandler = new Senparc.Weixin.TenPay.V3.ResponseHandler(null);
            resHandler.SetKey(WxPayKey);
            // The notification is acted on only if its signature checks out against WxPayKey, and
            // only if both return_code and result_code are SUCCESS.
            if (resHandler.IsTenpaySign())
            {
                var outTradeNo = resHandler.GetParameter("out_trade_no");
                //支付结果
                var payResult = resHandler.GetParameter("return_code");
                if ("SUCCESS".Equals(payResult) && "SUCCESS".Equals(resHandler.GetParameter("result_code")))
                {
                    using (var db = new SPContext())
                    {
                        var order = db.web_user_buyvip.FirstOrDefault(m => m.orderNo == outTradeNo);
                        // An order that is already paid is not changed again, so a repeated
                        // notification doesn't restart the three-month period. That case and an
                        // unknown order number both reply SUCCESS with a "no such order" message.
                        if (order != null && order.payState != 1)
                        {
                            order.startTime = DateTime.Now;
                            // Membership runs three months from the moment the notification is
                            // handled, not from when the order was created.
                            order.endTime = DateTime.Now.AddMonths(3);
                            order.payState = 1;
                            order.payTime = DateTime.Now;
                            // The reply is SUCCESS only if the update was saved; otherwise it is
                            // FAIL.
                            res = db.SaveChanges() > 0 ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>" : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                        }
                        else
                        {
                            res = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }
                    }
                }
                else
                {
                    res = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }
            }
            else
            {
                res = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }
            Response.ContentType = "text/xml";
            // Any output buffered so far is cleared so the reply contains only the XML, and
            // Response.End stops further output.
            Response.Clear();
            Response.Write(res);
            Response.End();
        }
    }
}
