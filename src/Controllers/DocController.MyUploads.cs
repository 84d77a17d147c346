/*
 * Handles a logged-in user's membership, balance top-up, document upload and coupon pages, loading
 * the user through the session open id in each action. A membership counts as active when a
 * web_user_buyvip row has payState 1 and its start and end times bracket the current time; the
 * info, free signup and success pages redirect to each other based on that test. A top-up first
 * stores an unpaid web_userwxorder, then asks WeChat Pay for a JSAPI prepay id. MyBalanceBuy later
 * receives the signed payment notice, marks the order paid and credits the balance with a ledger
 * row. Uploads are saved under a dated folder, converted to PDF for Word and PowerPoint, counted
 * for pages and recorded in web_file; UserSendWord then turns that record into a web_word
 * submission.
 */
using System;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using App.Utils;
using iTextSharp.text.pdf;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V2;
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// Site root that every payment callback address below is built on, so it must not end with
        /// a slash, or the addresses would contain a double slash.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        /// <summary>
        /// WeChat app id, sent both in the unified order request and in the JS payment parameters
        /// returned to the browser.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        //微信开发者AppSecret
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        //微信支付商户号 MCHID
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        //微信支付Key
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        //微信支付signKey MD5
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        //公众号支付支付成功后通知地址
        public static readonly string NotifyUrl = String.Format("{0}/Doc/ServerBuy", WebDomian);

        /// <summary>
        /// Callback addresses for other payment flows, built from the domain the same way as
        /// NotifyUrl.
        /// </summary>
        public static readonly string ServerPrintNotifyUrl = String.Format("{0}/Doc/ServerPrintBuy", WebDomian);
        public static readonly string VipNotifyUrl = String.Format("{0}/Doc/VipBuy", WebDomian);
        /// <summary>
        /// Target of the top-up payment notice that WeChat Pay posts to MyBalanceBuy.
        /// </summary>
        public static readonly string PayBalanceNotifyUrl = String.Format("{0}/Doc/MyBalanceBuy", WebDomian);
        public static readonly string Wxsslcertpassword = ConfigHelper.GetConfigString("wxSSLCERT_PASSWORD");


        /// <summary>
        /// Shows the active membership; a user without one is sent to the purchase page instead.
        /// </summary>
        public ActionResult VipInfo()
        {
            // Checked before the session value is read, since the next line dereferences the
            // session open id.
            PubVar.UserLoginState("/Doc/VipInfo");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                var dt = DateTime.Now;
                // An active membership needs payState 1 and start <= now <= end; if several rows
                // match, FirstOrDefault picks any one of them.
                var vip = db.web_user_buyvip.FirstOrDefault(m => m.userId == user.Id && m.payState == 1 && m.startTime <= dt && m.endTime >= dt);
                if (vip != null)
                {
                    ViewBag.info = vip;
                    return View(user);
                }
                return Redirect("/Doc/BuyVip/");
            }
        }


        /// <summary>
        /// Signup page for the free membership; a user who is already a member goes straight to the
        /// success page.
        /// </summary>
        public ActionResult FreeVip()
        {
            PubVar.UserLoginState("/Doc/FreeVip");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                var dt = DateTime.Now;
                if (db.web_user_buyvip.Any(m => m.userId == user.Id && m.startTime <= dt && m.endTime >= dt && m.payState == 1))
                {
                    return Redirect("/Doc/FreeVipSuccess");
                }
            }
            return View(user);
        }

        /// <summary>
        /// Grants a free one-year membership and stores the school, college and profession chosen
        /// on the page.
        /// </summary>
        public JsonResult FreeVip_Action(int school, int college, int profession)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                if (user != null)
                {
                    var dt = DateTime.Now;
                    // Repeated calls do not stack memberships: an active one makes this return
                    // success without inserting another row.
                    if (db.web_user_buyvip.Any(m => m.userId == user.Id && m.startTime <= dt && m.endTime >= dt && m.payState == 1))
                    {
                        return Json(new JsonMsg() { state = true, msg = "您的VIP会员账户已开通！" });
                    }
                    // The row is stored already paid (payState 1, money 0), so the
                    // active-membership test in VipInfo and FreeVipSuccess accepts it at once. The
                    // order number is "FREE", the user id and a yyMMddHHmmss stamp; user 15
                    // therefore gets "FREE15" followed by twelve digits.
                    var wxOrder = new web_user_buyvip
                    {
                        userId = user.Id,
                        money = 0,
                        schoolId = school,
                        collegeId = college,
                        professionId = profession,
                        startTime = DateTime.Now,
                        endTime = DateTime.Now.AddYears(1),
                        creatTime = DateTime.Now,
                        payState = 1,
                        payTime = DateTime.Now,
                        orderNo = String.Format("FREE{0}{1:yyMMddHHmmss}", user.Id, DateTime.Now)
                    };
                    db.web_user_buyvip.Add(wxOrder);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new JsonMsg() { state = true, msg = "会员开通成功" });
                    }
                    return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                }
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }

        }

        /// <summary>
        /// Confirmation page after the free signup; if no active membership is found, it sends the
        /// user back to the signup page.
        /// </summary>
        public ActionResult FreeVipSuccess()
        {
            PubVar.UserLoginState("/Doc/FreeVipSuccess");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                var dt = DateTime.Now;
                var vip = db.web_user_buyvip.FirstOrDefault(m => m.userId == user.Id && m.payState == 1 && m.startTime <= dt && m.endTime >= dt);
                if (vip != null)
                {
                    ViewBag.info = vip;
                    return View(user);
                }
                return Redirect("/Doc/FreeVip/");
            }
        }
        //余额充值
        public ActionResult MyBalance()
        {
            PubVar.UserLoginState("/Doc/MyBalance");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        /// <summary>
        /// Creates a top-up order and returns the parameters the browser's WeChat JSAPI payment
        /// needs, or an error message.
        /// </summary>
        public JsonResult PayMyBalance(decimal money)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (var db = new SPContext())
            {
                if (user != null)
                {
                    // Only positive amounts with at most two decimals pass: 12.50 passes, while
                    // 12.345 rounds to 12.35, differs from the input and is rejected. This keeps
                    // the fen conversion below exact.
                    if (money <= 0 || decimal.Round(money, 2) != money)
                    {
                        return Json(new JsonMsg() { state = false, msg = "充值金额错误！" });
                    }
                    // OrderType 1 marks a top-up and OrderFlag 0 marks it unpaid; MyBalanceBuy
                    // checks both. The order number is "CZ", the user id, a yyMMddHHmmss stamp and
                    // two random characters, so two orders made in the same second are still told
                    // apart.
                    var wxOrder = new web_userwxorder()
                    {
                        OrderNo = string.Format("CZ{0}{1:yyMMddHHmmss}{2}", user.Id, DateTime.Now, TenPayUtil.BuildRandomStr(2)),
                        UerId = user.Id,
                        Balance = money,
                        OrderType = 1,
                        Instroduce = string.Format("用户微信充值{0}元", money),
                        AddTime = DateTime.Now,
                        OrderFlag = 0,
                        PrintOrderId = 0,
                        IsCoupon=0,
                        CourseId=0,
                        WordId=0
                    };
                    db.web_userwxorder.Add(wxOrder);
                    // The order is saved before WeChat Pay is called, so the callback can find it
                    // by number. If the payment request then fails, the row stays in place with
                    // OrderFlag 0.
                    if (db.SaveChanges() > 0)
                    {
                        try
                        {
                            //生成微信支付请求
                            string timeStamp = TenPayV3Util.GetTimestamp();
                            string nonceStr = TenPayV3Util.GetNoncestr();
                            // The amount is sent in fen: 12.50 yuan becomes 1250. The user's open
                            // id is required for a JSAPI payment, and the notice for this payment
                            // goes to PayBalanceNotifyUrl.
                            var xmlDataInfo = new TenPayV3UnifiedorderRequestData(
                              WxAppId, WxMchid, "VIP会员购买", wxOrder.OrderNo,
                              (int)(wxOrder.Balance * 100), Request.UserHostAddress,
                              PayBalanceNotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr                             
                            );
                            var result = TenPayV3.Unifiedorder(xmlDataInfo);
                            // Without a prepay id, the gateway's message is thrown so that the
                            // catch below logs it together with the order id.
                            if (string.IsNullOrEmpty(result.prepay_id))
                                throw new InvalidOperationException(result.return_msg);
                            var package = string.Format("prepay_id={0}", result.prepay_id);
                            // The package field must read "prepay_id=..."; paySign is computed
                            // over exactly these app id, timestamp, nonce and package values, so
                            // none of them may change after signing.
                            dynamic jspayinfo = new
                            {
                                appId = WxAppId,
                                timeStamp = timeStamp,
                                nonceStr = nonceStr,
                                package = package,
                                paySign = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey)
                            };
                            return Json(new JsonMsg() { state = true, msg = "支付订单创建成功", obj = jspayinfo });
                        }
                        catch (Exception ex)
                        {
                            FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, String.Format("【会员充值:{0}】：", wxOrder.Id) + ex);
                            return Json(new JsonMsg() { state = false, msg = "创建支付订单失败" });
                        }
                    }
                    return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                }
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }
        }
        /// <summary>
        /// Payment notice endpoint for top-ups. It checks the signature, matches the order, credits
        /// the balance and answers with the XML that WeChat Pay reads.
        /// </summary>
        public void MyBalanceBuy()
        {
            var resXml = "";
            var resHandler = new Senparc.Weixin.TenPay.V3.ResponseHandler(null);
            resHandler.SetKey(WxPayKey);
            // The signature is checked with WxPayKey, the same key used to sign the unified order;
            // an unsigned or tampered notice gets FAIL.
            if (resHandler.IsTenpaySign())
            {
                //商户订单号
                string outTradeNo = resHandler.GetParameter("out_trade_no");
                string returnCode = resHandler.GetParameter("return_code");
                string totalFee = resHandler.GetParameter("total_fee");
                if ("SUCCESS".Equals(returnCode) && "SUCCESS".Equals(resHandler.GetParameter("result_code")))
                {
                    using (var db = new SPContext())
                    {
                        //检查该订单是否已经存在
                        var order = db.web_userwxorder.FirstOrDefault(m => m.OrderNo == outTradeNo);
                        // A credit happens only for an existing, unpaid top-up whose amount in fen
                        // equals total_fee. For example, a balance of 12.50 gives "1250", which
                        // must match the notice exactly. An order already flagged 1 fails this
                        // test, so a repeated notice credits nothing.
                        if (order != null && order.OrderType == 1 && order.OrderFlag != 1 && order.Balance > 0 &&
                            ((int)(order.Balance * 100)).ToString(CultureInfo.InvariantCulture) == totalFee)
                        {
                            var u = db.web_user.FirstOrDefault(m => m.Id == order.UerId);
                            // The order is marked paid even if the user row is missing; in that
                            // case no balance is added.
                            order.OrderFlag = 1;
                            order.DoTime = DateTime.Now;

                            if (u != null)
                            {
                                // The ledger row is built after the balance increment, so its
                                // start value is found by subtracting: a balance of 30 plus 12.50
                                // gives end 42.50 and start 30.
                                u.Balance = u.Balance + order.Balance;
                                db.web__userbalance.Add(new web__userbalance
                                {
                                    UerId = u.Id,
                                    DoBalance = order.Balance,
                                    StartBalance = u.Balance - order.Balance,
                                    EndBalance = u.Balance,
                                    BalanceType = 1,
                                    Introduce = "用户余额充值",
                                    AddTime = DateTime.Now
                                });
                            }
                            // The order flag, the balance and the ledger row are written in one
                            // SaveChanges call. FAIL is answered only when nothing is saved.
                            resXml = (db.SaveChanges() > 0) ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>" : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                        }
                        else
                        {
                            // Answers SUCCESS when no matching unpaid order exists, which includes
                            // a repeat notice for an order that was already credited.
                            resXml = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }
                    }
                }
                else
                {
                    resXml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }
            }
            else
            {
                resXml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }
            // The buffer is cleared before writing so that only the XML reply is sent; End then
            // stops the request so no view output follows.
            Response.ContentType = "text/xml";
            Response.Clear();
            Response.Write(resXml);
            Response.End();
        }
        /// <summary>
        /// Returns the current balance with two decimals, e.g. 42.5 becomes "42.50", carried in the
        /// msg field.
        /// </summary>
        public JsonResult GetMyBalance()
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return user == null
                ? Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新页面重试！" })
                : Json(new JsonMsg() { state = true, msg = user.Balance.ToString("0.00") });
        }

        public ActionResult MyUploadFile()
        {
            PubVar.UserLoginState("/Doc/MyUploadFile");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        /// <summary>
        /// Accepts one document from the form field Img_btn1, stores it, and returns its web_file
        /// id, page count, a previewable PDF path and its name without the extension.
        /// </summary>
        public JsonResult UploadUserFile()
        {
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    try
                    {
                        //一次传一个
                        var file = Request.Files["Img_btn1"];
                        if (file != null && file.FileName != "")
                        {
                            var properFile = ".pdf,.doc,.docx,.ppt,.pptx";
                            // The configured UploadPath is joined to "files/" by plain string
                            // concatenation, so it must end with a slash. It is also mapped again
                            // with "~" in front, so it must begin with one.
                            var fPath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            if (Directory.Exists(fPath))
                            {
                                //文件名
                                var filename = file.FileName;
                                //扩展名
                                var ext = Path.GetExtension(filename);

                                // Path.GetExtension gives an empty string for a name without an
                                // extension. That case fails the list check below and gets the
                                // "only supports" message.
                                if (ext != null)
                                {
                                    var lext = ext.ToLower();
                                    if (file.InputStream != null)
                                    {
                                        // 52428800 bytes is 50 × 1024 × 1024, the 50MB limit.
                                        if (file.InputStream.Length > 52428800L)//50MB
                                        {
                                            return Json(new JsonMsg() { state = false, msg = "文件上传最大50MB" });
                                        }
                                        // The extension is lowercased first, so "Report.DOCX" is
                                        // accepted as ".docx".
                                        if (!string.IsNullOrEmpty(lext) && properFile.Split(',').Contains(lext))
                                        {
                                            // Files are grouped into one folder per day, with the
                                            // folder created the first time it is needed.
                                            var ymd = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                                            fPath = fPath + "files/" + ymd + "/";
                                            if (!Directory.Exists(fPath))
                                            {
                                                Directory.CreateDirectory(fPath);
                                            }

                                            // The stored name is the user id, a timestamp down to
                                            // ten-thousandths of a second, and the lowercased
                                            // extension, such as "15_<yyyyMMddHHmmss_ffff>.docx",
                                            // so the original file name never reaches the disk.
                                            var saveFileName = string.Format("{0}_{1}{2}", user.Id, DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo), lext);
                                            var cFilePath = fPath + saveFileName;
                                            var sFilePath = ConfigHelper.GetConfigString("UploadPath") + "files/" + ymd + "/" + saveFileName;
                                            //保存文件
                                            file.SaveAs(cFilePath);
                                            //文件页数
                                            var pageCount = 1;
                                            // Starts as the stored file's own path; for Word and
                                            // PowerPoint it is replaced by the converted PDF's
                                            // path.
                                            var ftype = sFilePath;

                                            //得到文件页数，并且转成pdf
                                            if (lext == ".pdf")
                                            {
                                                // Page counts come only from PDFs; the reader is
                                                // closed at once so the file is not left open.
                                                var reader = new PdfReader(cFilePath);
                                                pageCount = reader.NumberOfPages;
                                                reader.Close();
                                            }
                                            if (lext == ".doc" || lext == ".docx")
                                            {
                                                // Every occurrence of the extension in the virtual
                                                // path is replaced, giving the sibling PDF path. For
                                                // "…/15_x.docx" the result is "…/15_x.pdf", which
                                                // UserSendWord later accepts as the file URL.
                                                var fileTransDoc = sFilePath.Replace(lext, ".pdf");
                                                FileTransform.WordToPdf(cFilePath, Server.MapPath(String.Format("~{0}", fileTransDoc)));
                                                using (var reader = new PdfReader(Server.MapPath(String.Format("~{0}", fileTransDoc))))
                                                {
                                                    pageCount = reader.NumberOfPages;
                                                }
                                                ftype = fileTransDoc;

                                            }
                                            if (lext == ".ppt" || lext == ".pptx")
                                            {
                                                var fileTransDoc = sFilePath.Replace(lext, ".pdf");
                                                FileTransform.PptToPdf(cFilePath, Server.MapPath(String.Format("~{0}", fileTransDoc)));
                                                using (var reader = new PdfReader(Server.MapPath(String.Format("~{0}", fileTransDoc))))
                                                {
                                                    pageCount = reader.NumberOfPages;
                                                }
                                                ftype = fileTransDoc;

                                            }

                                            // The text after the last dot of the stored name, e.g.
                                            // "docx" without the dot. UserSendWord rebuilds the
                                            // PDF path from it as "." + Ext.
                                            var fileext = saveFileName.Substring(saveFileName.LastIndexOf(".", StringComparison.Ordinal) + 1, saveFileName.Length - saveFileName.LastIndexOf(".", StringComparison.Ordinal) - 1).ToLower();
                                            //保存数据库
                                            var webFile = new web_file()
                                            {
                                                UerId = user.Id,
                                                WordId = 0,
                                                Name = filename,
                                                Url = sFilePath,
                                                AddTime = DateTime.Now,
                                                DelFlag = 1,
                                                IsPic = 0,
                                                Ext = fileext
                                            };
                                            db.web_file.Add(webFile);
                                            db.SaveChanges();

                                            // The name removes every occurrence of the
                                            // original-case extension, so "Notes.pdf" is returned
                                            // as "Notes".
                                            var r = new { solid = webFile.Id, pages = pageCount, furl = ftype, name = webFile.Name.Replace(ext, "") };
                                            return Json(new JsonMsg() { state = true, msg = "文件上传成功", obj = r });
                                        }
                                        return Json(new JsonMsg() { state = false, msg = "只支持PDF、Word和PPT文档" });
                                    }
                                    return Json(new JsonMsg() { state = false, msg = "文件上传错误" });
                                }
                                return Json(new JsonMsg() { state = false, msg = "请选择要上传的文件" });
                            }
                            return Json(new JsonMsg() { state = false, msg = "上传目录不存在" });
                        }
                        return Json(new JsonMsg() { state = false, msg = "请选择要上传的文件" });
                    }
                    catch
                    {
                        return Json(new JsonMsg() { state = false, msg = "文件上传错误" });
                    }
                }
            }
            return Json(new JsonMsg() { state = false, msg = "用户登录信息过期，请刷新该页面！" });
        }


        /// <summary>
        /// Turns a file uploaded by the current user into a web_word entry with Flag 0, which the
        /// success message describes as awaiting review.
        /// </summary>
        public JsonResult UserSendWord(string name, int shuxing, int leixing, decimal money, int integral, int schoolid,
            int collegeid, int professionid, string fileurl, int filesid, int pages)
        {
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    if (!ValidataCommand.CreateInstance().isString(name, fileurl))
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误！" });
                    }
                    var webFile = db.web_file.FirstOrDefault(m => m.Id == filesid && m.UerId == user.Id);
                    // The file must belong to the caller. The URL must be either the stored path
                    // or that path with "." + Ext swapped for ".pdf", which are the two values
                    // UploadUserFile can return as furl.
                    if (webFile == null || (fileurl != webFile.Url && fileurl != webFile.Url.Replace("." + webFile.Ext, ".pdf")))
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误！" });
                    }
                    //payTyoe默认为人民币收费
                    var payType = 2;
                    //默认免费
                    var downVoucher = 0;

                    var money_temp = new decimal();
                    //积分支付
                    if (leixing == 2)
                    {
                        payType = 1;
                        downVoucher = integral;
                    }
                    else if (leixing == 1)
                    {
                        money_temp = money;
                    }
                    // Price and oldPrice both start at the chosen amount, and shuxing is stored in
                    // feat_e.
                    var ws = new web_word()
                    {
                        ClassId = 0,
                        StyleId = 0,
                        UserId = user.Id,
                        Flag = 0,
                        Name = name,
                        Remark = user.NickName,
                        Image = "",
                        Image1 = "",
                        Image2 = "",
                        Music = "",
                        Price = money_temp,
                        Diff = "1",
                        Rarity = "1",
                        Tag = "",
                        Introduce = name,
                        FileName = name,
                        FileUrl = fileurl,
                        LookSum = 0,
                        AddTime = DateTime.Now,
                        Pages = pages,
                        AlbumId = 0,
                        SchoolId = schoolid,
                        CollegeId = collegeid,
                        ProfessionId = professionid,
                        SubjectId = 0,
                        SubjectClassId = 0,
                        oldPrice = money_temp,
                        zanNum = 0,
                        shareNum = 0,
                        feat_a = 0,
                        feat_b = 0,
                        feat_c = 0,
                        feat_d = 0,
                        feat_e = shuxing,
                        downVoucher = downVoucher,
                        payType = payType,
                        fileSize = "100K",
                        isFreePrint = 0
                    };
                    db.web_word.Add(ws);
                    return (db.SaveChanges() > 0)
                        ? Json(new JsonMsg { state = true, msg = "文档提交成功，请耐心等待审核！" })
                        : Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                }
            }

            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
        }

        /// <summary>
        /// Loads the user's coupons by unionId and hands the usable, used and expired lists to the
        /// view.
        /// </summary>
        public ActionResult MyCoupon()
        {
            PubVar.UserLoginState("/Doc/MyCoupon");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
       
            var coupons = UserCenterHelper.GetMyCoupons(user.unionId);
            ViewBag.CouponList = coupons.CanUseList;
            ViewBag.CouponUsedList = coupons.UsedList;
            ViewBag.CouponExpiredList = coupons.OutTimeList;
            return View();
        }

       
    }
}
