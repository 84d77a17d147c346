/*
 * Handles WeChat Pay server notifications and pays print shops, as an MVC controller that writes
 * raw XML replies. NotifyUrl checks the signature and the two result codes, then loads the
 * matching row of web_userwordorder by out_trade_no and marks it paid. By OrderType it then
 * records a word purchase with author and referral shares, tops up a user balance and grants
 * coupons, or marks a print order paid. Every change goes through one SPContext and is committed
 * by a single SaveChanges whose result picks the reply. KuaiYinNotifyUrl applies the same checks
 * to wky_order. PrintShopSettlement, callable only from the local machine and serialised by a
 * static lock, sums each shop's unsettled orders, sends the total by WeChat transfer and links the
 * orders to the payout. SettlementOrder shows that payout only to the shop whose openid matches
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Web;
using System.Web.Mvc;

using System.Linq;
using System.Web.Security;
using Microsoft.Ajax.Utilities;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using SharePint.Context;
using Senparc.Weixin.MP.Helpers;

namespace SharePint.Controllers
{
    /// <summary>
    /// 微信支付回调
    /// </summary>
    public class PayController : Controller
    {
        /// <summary>
        /// Instance field, read from config each time a controller is built; it is the key used
        /// both to verify callback signatures and to build the transfer request in
        /// PrintShopSettlement.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        #region 属性

        /// <summary>
        /// 授权域名
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        /// <summary>
        /// 微信公众号的AppId
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");

        /// <summary>
        /// 微信公众号的AppSecret
        /// </summary>
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");


        /// <summary>
        /// 微信支付商户号
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        /// <summary>
        /// 微信支付秘钥
        /// </summary>
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");

        /// <summary>
        /// 微信支付回调
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// 文件上传
        /// </summary>
        public static readonly string KuaiYinTransferFileNotifyUrl = ConfigHelper.GetConfigString("kyTransferFileNotifyUrl");

        /// <summary>
        /// 打印状态
        /// </summary>
        public static readonly string KuaiYinPrintTaskNotifyUrl = ConfigHelper.GetConfigString("kyPrintTaskNotifyUrl");


        /// <summary>
        /// 扫描结果
        /// </summary>
        public static readonly string KuaiYinScanNotifyUrl = ConfigHelper.GetConfigString("kyScanNotifyUrl");
        #endregion

        #region 微信支付回调

        /// <summary>
        /// Entry point for the payment notification; returns nothing and answers by writing an XML
        /// body straight to the Response, so every branch below must leave reCode set.
        /// </summary>
        public void NotifyUrl()
        {
            // Each path through the try or the catch assigns reCode before it is written at the
            // end.
            string reCode = "";

            // The try wraps parsing, database work and SaveChanges; any exception, such as
            // int.Parse on a missing setting or a database error, is logged and answered with FAIL
            // instead of an error page.
            try
            {
                //微信的回调数据也是ResponseHandler对象，这里直接复用
                var resHandler = new Senparc.Weixin.TenPay.V3.ResponseHandler(null);


                // Runs before the signature check, so every incoming notification is logged with
                // its out_trade_no, whether or not it later verifies.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【支付回调:】：微信订单号 {0} 回调成功", resHandler.GetParameter("out_trade_no")));
                // The key must be set before IsTenpaySign, because the check recomputes the
                // signature from the received parameters with this key.
                resHandler.SetKey(this.WxPayKey);
                // A failed signature check goes straight to the FAIL reply at the bottom without
                // touching the database.
                if (resHandler.IsTenpaySign())
                {
                    //微信订单号
                    string out_trade_no = resHandler.GetParameter("out_trade_no");
                    // return_code reports the communication result and result_code the payment
                    // result; both must be SUCCESS for the order to be processed.
                    string returnCode = resHandler.GetParameter("return_code");
                    // Calling Equals on the literal means a missing parameter (null) simply
                    // compares false instead of throwing.
                    if ("SUCCESS".Equals(returnCode) && "SUCCESS".Equals(resHandler.GetParameter("result_code")))
                    {
                        // One context spans all order handling; nothing is written until
                        // SaveChanges below, so an exception anywhere before it discards every
                        // change made in this callback.
                        using (var db = new SPContext())
                        {

                            // out_trade_no is the merchant order number sent to WeChat when
                            // paying, so it matches OrderNo.
                            var order = db.web_userwxorder.FirstOrDefault(m => m.OrderNo == out_trade_no);


                            // OrderFlag 1 means already paid; a repeated notification for a paid
                            // order skips this block and gets the SUCCESS reply below, so balances
                            // and shares are not credited twice.
                            if (order != null && order.OrderFlag != 1)
                            {

                                // The buyer may be missing; the recharge and referral branches
                                // check for null, while the purchase row below uses order.UerId
                                // directly.
                                var user = db.web_user.FirstOrDefault(m => m.Id == order.UerId);
                                // Marking the order paid here means that, as long as the order row
                                // is tracked, SaveChanges has at least this change to write.
                                order.OrderFlag = 1;
                                order.DoTime = System.DateTime.Now;
                                #region 购买印文
                                // OrderType 0 buys one word, 1 recharges the balance, 2 or 4 pays
                                // a print order; each value matches at most one of the following
                                // if blocks, and any other value only marks the order paid.
                                if (order.OrderType == 0)
                                {
                                    // A null or non-positive WordId leaves the order marked paid
                                    // with nothing else recorded.
                                    if (order.WordId != null && order.WordId > 0)
                                    {


                                        // If the word no longer exists the payment is still
                                        // accepted and flagged, but no purchase or share is
                                        // recorded.
                                        var word = db.web_word.FirstOrDefault(m => m.Id == order.WordId);
                                        if (word != null)
                                        {

                                            // Purchase row for the buyer, priced at order.Balance
                                            // (the amount actually paid); PressId takes the word's
                                            // CreatId and FenxiaoId takes the order's PressId.
                                            db.web_userwordbuy.Add(new web_userwordbuy
                                            {
                                                UerId = order.UerId,
                                                WordId = word.Id,
                                                BuyType = 1,
                                                BugTime = System.DateTime.Now,
                                                Flag = 1,
                                                PayTime = System.DateTime.Now,
                                                Price = order.Balance,
                                                PressId = word.CreatId,
                                                FenxiaoId = order.PressId
                                            });


                                            // Only when payType is 2 are author and referral
                                            // shares computed; for any other value the purchase
                                            // row is the only record added.
                                            if (word.payType == 2)
                                            {

                                                // Author share applies only to words owned by a
                                                // user; words with no UserId (null or 0) skip
                                                // straight to the referral check.
                                                if (word.UserId != null && word.UserId > 0)
                                                {
                                                    // If the owning user row is missing, no author share
                                                    // is paid but the referral check below still runs.
                                                    var userw = db.web_user.FirstOrDefault(m => m.Id == word.UserId);
                                                    if (userw != null)
                                                    {

                                                        // Setting 20 is read as a whole-number percentage; a
                                                        // value that is not an integer makes int.Parse
                                                        // throw, which reaches the outer catch and abandons
                                                        // the whole callback unsaved.
                                                        var getper = int.Parse(PubVar.GetSettingByNo(20));
                                                        // Percentages outside 1 to 100, including 0, turn
                                                        // the author share off.
                                                        if (getper > 0 && getper <= 100)
                                                        {
                                                            // Share of the list price, not of the amount paid:
                                                            // for Price 10 and getper 30 this gives 10 * 30 /
                                                            // 100 = 3.
                                                            var getbal = word.Price * getper / 100;

                                                            // The ledger row takes StartBalance and EndBalance
                                                            // from Profit before it is changed, so the row must
                                                            // be built before the update on the next statement.
                                                            db.web_userprofit.Add(new web_userprofit
                                                            {
                                                                UerId = userw.Id,
                                                                WordId = word.Id,
                                                                DoBalance = getbal,
                                                                StartBalance = userw.Profit,
                                                                EndBalance = userw.Profit + getbal,
                                                                Introduce = "印文出售",
                                                                AddTime = System.DateTime.Now,
                                                                PressId = word.CreatId,
                                                            });

                                                            // Updating Profit after the ledger row keeps
                                                            // StartBalance equal to the old value; swapping the
                                                            // two would record the new balance as the start.
                                                            userw.Profit = userw.Profit + getbal;
                                                        }
                                                    }

                                                }

                                                // Referral payouts need the buyer, because the share
                                                // record is looked up by the buyer's id.
                                                if (user != null)
                                                {

                                                    // Setting 23 is the referral percentage, with the
                                                    // same parsing and 1 to 100 range rules as the
                                                    // author share.
                                                    var fxper = int.Parse(PubVar.GetSettingByNo(23));
                                                    // A value of 0 or above 100 disables referral
                                                    // payouts for both platform and author words.
                                                    if (fxper > 0 && fxper <= 100)
                                                    {

                                                        //这里是平台印文
                                                        if (word.UserId == null || word.UserId == 0)
                                                        {

                                                            // Setting 21 must be exactly "1" to pay referrals on
                                                            // words with no owning user.
                                                            if (PubVar.GetSettingByNo(21) == "1")
                                                            {
                                                                // The share record links this buyer and this word to
                                                                // the user who shared it; only the first match is
                                                                // used.
                                                                var shre = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == word.Id);
                                                                // The share must not have expired at the moment the
                                                                // callback runs; an expired or missing share pays no
                                                                // referral.
                                                                if (shre != null && shre.ExpireTime >= DateTime.Now)
                                                                {
                                                                    // The sharer receives the commission; a sharer row
                                                                    // that no longer exists pays nothing.
                                                                    var username = db.web_user.FirstOrDefault(m => m.Id == shre.FromUserId);
                                                                    // If the sharer is also the author, the context
                                                                    // returns the same tracked user, so StartBalance
                                                                    // here already includes the author share added
                                                                    // above.
                                                                    if (username != null)
                                                                    {

                                                                        // Same formula as the author share, with the
                                                                        // referral percentage: Price 10 and fxper 5 gives 10
                                                                        // * 5 / 100 = 0.5.
                                                                        var getbal = word.Price * fxper / 100;

                                                                        // Ledger row for the referral on a word with no
                                                                        // owning user; balances are taken before the update
                                                                        // that follows.
                                                                        db.web_userprofit.Add(new web_userprofit
                                                                        {
                                                                            UerId = username.Id,
                                                                            WordId = word.Id,
                                                                            DoBalance = getbal,
                                                                            StartBalance = username.Profit,
                                                                            EndBalance = username.Profit + getbal,
                                                                            Introduce = "平台印文推广",
                                                                            AddTime = System.DateTime.Now,
                                                                            PressId = word.CreatId,

                                                                        });

                                                                        // Applied after the ledger row so the row keeps the
                                                                        // pre-commission balance.
                                                                        username.Profit = username.Profit + getbal;
                                                                    }

                                                                }
                                                            }


                                                        }
                                                        else
                                                        {



                                                            // Setting 22 must be exactly "1" to pay referrals on
                                                            // words that belong to a user.
                                                            if (PubVar.GetSettingByNo(22) == "1")
                                                            {
                                                                // Same share lookup as the platform branch: by buyer
                                                                // id and word id, first match only.
                                                                var shre = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == word.Id);
                                                                // Expired or missing shares pay nothing.
                                                                if (shre != null && shre.ExpireTime >= DateTime.Now)
                                                                {
                                                                    // Sharer who receives the commission on a user-owned
                                                                    // word.
                                                                    var username = db.web_user.FirstOrDefault(m => m.Id == shre.FromUserId);
                                                                    // A missing sharer row skips the payout.
                                                                    if (username != null)
                                                                    {
                                                                        // Referral amount on the list price with the
                                                                        // referral percentage.
                                                                        var getbal = word.Price * fxper / 100;

                                                                        // Same ledger layout as the platform case, with a
                                                                        // different Introduce text so the two kinds of
                                                                        // referral can be told apart.
                                                                        db.web_userprofit.Add(new web_userprofit
                                                                        {
                                                                            UerId = username.Id,
                                                                            WordId = word.Id,
                                                                            DoBalance = getbal,
                                                                            StartBalance = username.Profit,
                                                                            EndBalance = username.Profit + getbal,
                                                                            Introduce = "作者印文推广",
                                                                            AddTime = System.DateTime.Now,
                                                                            PressId = word.CreatId,
                                                                        });

                                                                        // Update follows the ledger row for the same reason
                                                                        // as above.
                                                                        username.Profit = username.Profit + getbal;
                                                                    }

                                                                }
                                                            }

                                                        }

                                                    }
                                                }

                                            }
                                        }



                                    }


                                }
                                #endregion


                                #region 充值余额

                                // Recharge: the paid amount is added to the buyer's balance.
                                if (order.OrderType == 1)
                                {
                                    // With no buyer row the order is still marked paid but no
                                    // balance and no coupons are granted.
                                    if (user != null)
                                    {
                                        // Balance is raised first, so the ledger row below derives
                                        // StartBalance by subtraction: Balance 50 and order 20
                                        // give Balance 70, StartBalance 50, EndBalance 70.
                                        user.Balance = user.Balance + order.Balance;
                                        // Balance ledger row, written in the same SaveChanges as
                                        // the balance change.
                                        db.web__userbalance.Add(new web__userbalance
                                        {

                                            UerId = user.Id,
                                            DoBalance = order.Balance,
                                            StartBalance = user.Balance - order.Balance,
                                            EndBalance = user.Balance,
                                            BalanceType = 1,
                                            Introduce = "用户余额充值",
                                            AddTime = System.DateTime.Now,

                                        });


                                        // IsCoupon is used as the id of a web_userrecharge row; a
                                        // value of 0 or less grants no coupons.
                                        if (order.IsCoupon > 0) {
                                            // The recharge row must exist, though none of its
                                            // fields are used beyond the existence check.
                                            var order_coupon = db.web_userrecharge.FirstOrDefault(m => m.Id == order.IsCoupon);
                                            if (order_coupon != null) {

                                                // Coupon grant rules for this recharge id, sorted by
                                                // Id so the coupons are added in a stable order.
                                                var listcoupon = db.web_givecoupon.Where(m => m.RechargeId == order.IsCoupon).OrderBy(m=>m.Id).ToList();
                                                // An empty rule list just means the recharge carries
                                                // no coupons.
                                                if (listcoupon.Count > 0) {
                                                    // Each rule is handled on its own; several rules can
                                                    // grant different coupons for one recharge.
                                                    foreach (var giveinfo in listcoupon)
                                                    {
                                                        // GiveSum copies per rule: GiveSum 3 adds three
                                                        // coupon rows, and 0 or a negative value adds none.
                                                        for (int i = 0; i < giveinfo.GiveSum; i++)
                                                        {
                                                            // CouponId stores the grant rule's Id; ValidTime is
                                                            // now plus ValidDay days (ValidDay 30 means thirty
                                                            // days from the callback), and each coupon starts
                                                            // unused and unlinked.
                                                            db.web_usercoupon.Add(new web_usercoupon()
                                                            {
                                                                UerId = user.Id,
                                                                CouponId = giveinfo.Id,
                                                                GetTime = System.DateTime.Now,
                                                                ValidTime = System.DateTime.Now.AddDays(giveinfo.ValidDay),
                                                                IsRelation = 0,
                                                                IsUsed = 0,
                                                                PrintSum = giveinfo.PrintSum,
                                                                Instroduce = giveinfo.Instroduce

                                                            });
                                                        }
                                                    }
                                                }
                                            
                                            }


                                        }


                                    }

                                }

                                #endregion



                                #region 打印印文

                                // Types 2 and 4 both settle a print order whose id is held in
                                // PrintOrderId.
                                if (order.OrderType == 4 || order.OrderType == 2)
                                {
                                    // If the print order is missing, the word purchases and onward
                                    // handoff are skipped, but DealFirstWordFreePrint below still
                                    // runs.
                                    var porder = db.web_userprintorder.FirstOrDefault(m => m.Id == order.PrintOrderId);
                                    if (porder != null)
                                    {
                                        // Marks the print order paid; it is committed together
                                        // with the payment order.
                                        porder.PayFlag = 1;

                                        // Detail lines of the print order, each naming a word that
                                        // was printed.
                                        var orderdetail = db.web__userprintorderdetial.Where(m => m.OrderId == porder.Id).ToList();

                                        // Each detail line may add its own purchase row and
                                        // shares.
                                        foreach (var item in orderdetail)
                                        {
                                            // Detail lines whose word no longer exists are
                                            // skipped.
                                            var word = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                            // Only existing words are recorded as bought.
                                            if (word != null)
                                            {

                                                // Skips words the buyer already owns with Flag 1, so
                                                // printing an owned word again adds no purchase row
                                                // and pays no shares.
                                                if (db.web_userwordbuy.Count(m => m.UerId == order.UerId && m.WordId == item.WordId && m.Flag == 1) == 0)
                                                {

                                                    // Unlike the single purchase above, the price
                                                    // recorded is the word's list price, since the
                                                    // payment covers the whole print order.
                                                    db.web_userwordbuy.Add(new web_userwordbuy
                                                    {
                                                        UerId = order.UerId,
                                                        WordId = word.Id,
                                                        BuyType = 1,
                                                        BugTime = System.DateTime.Now,
                                                        Flag = 1,
                                                        PayTime = System.DateTime.Now,
                                                        Price = word.Price,
                                                        PressId = word.CreatId,
                                                        FenxiaoId = order.PressId
                                                    });


                                                    // Same payType 2 rule as in the single purchase
                                                    // path.
                                                    if (word.payType == 2)
                                                    {

                                                        // Author share only for user-owned words.
                                                        if (word.UserId != null && word.UserId > 0)
                                                        {
                                                            // Missing author row means no author share.
                                                            var userw = db.web_user.FirstOrDefault(m => m.Id == word.UserId);
                                                            // The referral check below runs either way.
                                                            if (userw != null)
                                                            {

                                                                // Same setting 20 percentage and same parse failure
                                                                // behaviour as above.
                                                                var getper = int.Parse(PubVar.GetSettingByNo(20));
                                                                // Outside 1 to 100 means no author share.
                                                                if (getper > 0 && getper <= 100)
                                                                {
                                                                    // Price 8 with getper 25 gives 8 * 25 / 100 = 2.
                                                                    var getbal = word.Price * getper / 100;

                                                                    // Same ledger layout as the single purchase, with a
                                                                    // different Introduce text marking a purchase made
                                                                    // through printing.
                                                                    db.web_userprofit.Add(new web_userprofit
                                                                    {
                                                                        UerId = userw.Id,
                                                                        WordId = word.Id,
                                                                        DoBalance = getbal,
                                                                        StartBalance = userw.Profit,
                                                                        EndBalance = userw.Profit + getbal,
                                                                        Introduce = "用户购买印文",
                                                                        AddTime = System.DateTime.Now,
                                                                        PressId = word.CreatId,
                                                                    });

                                                                    // Balance changes after the ledger row is built.
                                                                    userw.Profit = userw.Profit + getbal;
                                                                }
                                                            }

                                                        }

                                                        // Referral needs the buyer's id for the share
                                                        // lookup.
                                                        if (user != null)
                                                        {

                                                            // Setting 23 again, parsed per detail line.
                                                            var fxper = int.Parse(PubVar.GetSettingByNo(23));
                                                            // Out-of-range values disable referrals.
                                                            if (fxper > 0 && fxper <= 100)
                                                            {

                                                                //这里是平台印文
                                                                if (word.UserId == null || word.UserId == 0)
                                                                {

                                                                    // Platform words pay referrals only when setting 21
                                                                    // is "1".
                                                                    if (PubVar.GetSettingByNo(21) == "1")
                                                                    {
                                                                        // Share record for this buyer and word.
                                                                        var shre = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == word.Id);
                                                                        // Must be unexpired at callback time.
                                                                        if (shre != null && shre.ExpireTime >= DateTime.Now)
                                                                        {
                                                                            // Sharer receiving the commission.
                                                                            var username = db.web_user.FirstOrDefault(m => m.Id == shre.FromUserId);
                                                                            // Missing sharer means no payout.
                                                                            if (username != null)
                                                                            {

                                                                                // Referral share of the list price.
                                                                                var getbal = word.Price * fxper / 100;

                                                                                // Ledger row for a platform word referral.
                                                                                db.web_userprofit.Add(new web_userprofit
                                                                                {
                                                                                    UerId = username.Id,
                                                                                    WordId = word.Id,
                                                                                    DoBalance = getbal,
                                                                                    StartBalance = username.Profit,
                                                                                    EndBalance = username.Profit + getbal,
                                                                                    Introduce = "平台印文推广",
                                                                                    AddTime = System.DateTime.Now,
                                                                                    PressId = word.CreatId,

                                                                                });

                                                                                // Applied after the ledger row.
                                                                                username.Profit = username.Profit + getbal;
                                                                            }

                                                                        }
                                                                    }


                                                                }
                                                                else
                                                                {

                                                                    // User-owned words pay referrals only when setting
                                                                    // 22 is "1".
                                                                    if (PubVar.GetSettingByNo(22) == "1")
                                                                    {
                                                                        // Same share lookup as above.
                                                                        var shre = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == word.Id);
                                                                        // Expired shares pay nothing.
                                                                        if (shre != null && shre.ExpireTime >= DateTime.Now)
                                                                        {
                                                                            // Sharer of a user-owned word.
                                                                            var username = db.web_user.FirstOrDefault(m => m.Id == shre.FromUserId);
                                                                            // Missing sharer skips the payout.
                                                                            if (username != null)
                                                                            {
                                                                                // Same referral formula.
                                                                                var getbal = word.Price * fxper / 100;

                                                                                // Ledger row for an author word referral.
                                                                                db.web_userprofit.Add(new web_userprofit
                                                                                {
                                                                                    UerId = username.Id,
                                                                                    WordId = word.Id,
                                                                                    DoBalance = getbal,
                                                                                    StartBalance = username.Profit,
                                                                                    EndBalance = username.Profit + getbal,
                                                                                    Introduce = "作者印文推广",
                                                                                    AddTime = System.DateTime.Now,
                                                                                    PressId = word.CreatId,
                                                                                });

                                                                                // Applied after the ledger row.
                                                                                username.Profit = username.Profit + getbal;
                                                                            }

                                                                        }
                                                                    }

                                                                }

                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }

                                        // Only print orders with tongdao 2 are handed on together
                                        // with the payment order number; other values only get
                                        // PayFlag set here.
                                        if (porder.tongdao == 2)
                                        {
                                            // Called before SaveChanges, while the print order's
                                            // PayFlag change is still unsaved.
                                            PubVar.PrintShopInputByWenYin(porder, order.OrderNo);
                                        }


                                    }


                                    // Runs for every type 2 or 4 order, including when the print
                                    // order lookup found nothing.
                                    PubVar.DealFirstWordFreePrint(order);

                                }
                                

                                #endregion

                                

                                
                                // SaveChanges returns the number of rows written; 0 is answered
                                // with FAIL even though no exception occurred.
                                reCode = db.SaveChanges() > 0
                                    ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>"
                                    : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";



                            }
                            else
                            {
                                // Missing or already paid orders are acknowledged with SUCCESS, so
                                // a repeated notification gets an acknowledgement instead of
                                // reprocessing.
                                reCode = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                            }
                        }
                    }
                    else
                    {
                        // A notification with a valid signature but unsuccessful result is
                        // answered with FAIL and changes nothing.
                        reCode = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                    }
                }
                else
                {

                    // Signature check failed.
                    reCode = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }


            }
            catch (Exception e)
            {
                // The full exception is logged, including notifications that stopped midway;
                // nothing was saved because SaveChanges was not reached.
                FileCommand.CreateInstance().WriteLog(ErrorType.微信支付返回错误, "【支付回调】" + e);
                // Replaces any partial reCode with FAIL.
                reCode = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";


            }

            // Sent as XML, the format the notification reply is read in.
            Response.ContentType = "text/xml";
            // Clears anything already buffered so the body holds only the XML reply.
            Response.Clear();
            // Writes the XML reply chosen by the branches above.
            Response.Write(reCode);
            // Ends the request here so nothing more is appended to the reply.
            Response.End();

        }

        #endregion

        #region 快印的打印回调
        /// <summary>
        /// Notification handler for wky_order payments; it has no try/catch, so an exception is not
        /// turned into a FAIL reply.
        /// </summary>
        public void KuaiYinNotifyUrl()
        {
            // Every branch below assigns reCode.
            string reCode = "";
            // Reads the notification parameters from the current request, as NotifyUrl does.
            var resHandler = new Senparc.Weixin.TenPay.V3.ResponseHandler(null);
            // Key must be set before the signature check.
            resHandler.SetKey(this.WxPayKey);
            // Unsigned or wrongly signed requests get FAIL without touching the database.
            if (resHandler.IsTenpaySign())
            {
                //微信订单号
                string out_trade_no = resHandler.GetParameter("out_trade_no");
                // Both return_code and result_code must be SUCCESS.
                string returnCode = resHandler.GetParameter("return_code");
                // A missing parameter compares false rather than throwing.
                if ("SUCCESS".Equals(returnCode) && "SUCCESS".Equals(resHandler.GetParameter("result_code")))
                {
                    // Context for the single order update.
                    using (var db = new SPContext())
                    {


                        // Matched on OrderNo, the merchant order number sent to WeChat.
                        var orderInfo = db.wky_order.FirstOrDefault(m => m.OrderNo == out_trade_no);
                        // PayState 1 marks a paid order, so repeat notifications skip the handoff
                        // and get the SUCCESS reply.
                        if (orderInfo != null && orderInfo.PayState != 1)
                        {
                            // Called before PayState is set; if it throws, nothing is saved and
                            // the order stays unpaid.
                            PubVar.PrintShopInputByKuaiYin(orderInfo);
                            // PayState and PayTime are committed together by the SaveChanges
                            // below.
                            orderInfo.PayState = 1;
                            orderInfo.PayTime = DateTime.Now;
                            // No rows written gives FAIL.
                            reCode = db.SaveChanges() > 0
                                    ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>"
                                    : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";

                        }
                        else
                        {
                            // Missing or already paid order is acknowledged with SUCCESS.
                            reCode = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }


                    }
                }
                else
                {
                    // Payment not successful.
                    reCode = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }

            }
            else
            {
                // Signature check failed.
                reCode = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }

            // Same reply sequence as NotifyUrl: XML type, clear, write, end.
            Response.ContentType = "text/xml";
            Response.Clear();
            Response.Write(reCode);
            Response.End();
        }
        #endregion



        #region 印享全实时到账转账脚本

        // Serialises the payout runs, so that two runs never pay the same unsettled orders.
        private static readonly object SettlementLock = new object();

        // Run by the server's own scheduler: a request from another machine is refused.
        public string PrintShopSettlement()
        {
            // Request.IsLocal is true only when the request comes from the same machine.
            if (!Request.IsLocal)
            {
                // Remote callers are refused before the lock or the database are touched.
                return "FAIL";
            }
            // The lock is static, so it covers every request in this process, and it is held
            // through the network transfers; a second run waits until the first finishes.
            lock (SettlementLock)
            using (var db = new SPContext())
            {

                // Shops in Id order, so payouts happen in a repeatable sequence.
                var listprintShop = db.x_printshop.OrderBy(m=>m.Id);
                // Any() queries the database once; the foreach below queries again.
                if (!listprintShop.Any()) {

                    // No shops means nothing to pay.
                    return "SUCCESS";
                }

                // Each shop is settled on its own; a failure for one is caught inside the loop and
                // the next shop still runs.
                foreach (var shop in listprintShop) {
                    // Shops without an openid cannot receive a transfer and are skipped, their
                    // orders staying unsettled.
                    if (!string.IsNullOrEmpty(shop.WxOpenid)) {

                       
                        // Unsettled orders are those with Pmid 0 (not yet linked to a payout) and
                        // FromId 1 or 3; orders from other sources are never paid here.
                        var porder = db.x_printorder.Where(m => m.PrintShopId == shop.Id&&m.Pmid==0&&(m.FromId==1||m.FromId==3)).ToList();

                        // No unsettled orders means no payout for this shop.
                        if (porder.Any())
                        {
                            // DistinctBy keeps the first row for each OrderNo, so an order stored
                            // as several rows is counted once: rows X 2.00, X 2.00 and Y 1.50 sum
                            // to 3.50.
                            var dis = porder.DistinctBy(m => m.OrderNo);
                            // Total owed, taken from the first row's TotalPrice of each distinct
                            // order.
                            var to = dis.Sum(m => m.TotalPrice);
                            // Totals under 0.3 are left alone; their orders keep Pmid 0 and are
                            // added to the next run's total.
                            if (to >= 0.3M)
                            {
                                // Payout record built in memory with Flag 0; it is handed to
                                // PubVar.AddPrintShopMoney only after a successful transfer.
                                var pm = new x_printmoney { };
                                pm.PrintShopId = shop.Id;
                                // "P", the current time to the second as yyMMddHHmmss, "x" and the
                                // shop id; unique per shop as long as a shop is not paid twice
                                // within one second.
                                pm.OrderNo = string.Format("P{0:yyMMddHHmmss}x{1}", DateTime.Now, shop.Id);
                                pm.DoBalance = to;
                                // The description counts every order row and sums Pages over every
                                // row, without the OrderNo deduplication used for the amount.
                                pm.Introduce = string.Format("{0}打印{1}个订单共{2}页收款", shop.Name, porder.Count().ToString(), porder.Sum(m => m.Pages).ToString());
                                pm.Flag = 0;
                                pm.AddTime = DateTime.Now;
                                pm.DoTime = DateTime.Now;

                                // Transfer, bookkeeping and alert are wrapped so one shop's
                                // failure is logged and the loop moves on.
                                try
                                {

                                    // Transfer request carrying the payout number as the partner
                                    // trade number, the shop's openid as payee, NO_CHECK so no
                                    // real-name check is made, the amount and the description.
                                    var data = new Senparc.Weixin.TenPay.V3.TenPayV3TransfersRequestData(WxAppId, WxMchid, "", JSSDKHelper.GetNoncestr(), pm.OrderNo, shop.WxOpenid, WxPayKey, "NO_CHECK", "", pm.DoBalance, pm.Introduce, StringHelper.GetIP2(), null, null);


                                    // The transfer API needs the merchant client certificate, read
                                    // from the Config folder of the site.
                                    string file = Server.MapPath("~/Config/apiclient_cert.p12");
                                    // Password for that certificate, from configuration.
                                    string passWord = ConfigHelper.GetConfigString("wxSSLCERT_PASSWORD");

                                    // Calls the transfer API with the request and certificate; the
                                    // payment is sent before anything is recorded locally.
                                    Senparc.Weixin.TenPay.V3.TransfersResult res =
                                        Senparc.Weixin.TenPay.V3.TenPayV3.Transfers(null, data, file, passWord);
                                    // Only result_code is checked; any other value is treated as a
                                    // failed transfer and the orders stay unsettled.
                                    if (res.result_code == "SUCCESS")
                                    {
                                        // Marked done with the time the transfer succeeded, before
                                        // the record is stored.
                                        pm.Flag = 1;
                                        pm.DoTime = DateTime.Now;
                                        // The returned id is what links the settled orders to this
                                        // payout.
                                        var mid = PubVar.AddPrintShopMoney(pm);
                                        // Ids of every unsettled row included in this payout.
                                        var lid = new List<int> { };

                                        // Includes duplicate OrderNo rows, so all of them leave
                                        // the unsettled set together.
                                        foreach (var m in porder)
                                        {
                                            lid.Add(m.Id);
                                        }

                                        // Links the orders to the payout, so the next run's Pmid
                                        // == 0 filter no longer finds them.
                                        PubVar.SetPrintShopMoney(lid, mid);

                                        //推送到账消息

                                        try{

                                            // Total pages over all rows, for the notice to the
                                            // shop.
                                            var tolpages = porder.ToList().Sum(m => m.Pages);
                                            // Notice row built with the payout number,
                                            // description, pages and amount.
                                            var tip = new x_ordertip {
                                                PrintShopId = shop.Id,
                                                OrderNo = pm.OrderNo,
                                                PrinterName = pm.Introduce,
                                                Pages = tolpages,
                                                DoBalance = to,
                                                AddTime = System.DateTime.Now,
                                                Flag = 0

                                            };

                                            // Runs inside its own try, so a failure to notify the
                                            // shop cannot undo or repeat the payout already made.
                                            PubVar.PrintShopMoneyPush(tip, shop.Istip, shop.WxOpenid, shop.Name, pm.OrderNo, tip.DoBalance);

                                        }catch(Exception e1){
                                            // Notice failures are only logged.
                                            FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【实时到账推送错误-主方法】{0}", e1));

                                        }
                                       

                                       
                                    }
                                    else
                                    {
                                        // Logs the error code and text returned by the transfer
                                        // API.
                                        FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【实时到账】：错误码【{0}】，错误内容【{1}】", res.err_code, res.err_code_des));


                                     // Sends the error text as a WeChat message to a fixed openid;
                                     // if sending throws, the outer catch logs it.
                                     WeixinSendText("o_admin_openid_example", string.Format("【实时到账提醒】{0}",res.err_code_des));


                                    }


                                }
                                catch (Exception ep)
                                {

                                    // Logs the shop id and name with the exception; the loop
                                    // continues with the next shop.
                                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【实时到账】：订单号：{0} - {1}，错误【{2}】", shop.Id, shop.Name, ep));

                                }

                            }



                        }

                    }

                    


                }

                // Commits whatever this context is tracking before replying.
                db.SaveChanges();

                // Returned after all shops were tried, even when some transfers failed.
                return "SUCCESS";
            }
        }

        #endregion

        #region 收款回单

        /// <summary>
        /// id is a payout OrderNo, as built in PrintShopSettlement.
        /// </summary>
        public ActionResult SettlementOrder(string id) {
            // Passes this page's path to PubVar.UserLoginState before any lookup.
            PubVar.UserLoginState(string.Format("/Pay/SettlementOrder/{0}",id));

             // Read-only lookups for the receipt page.
             using (var db = new SPContext())
             {

                // Unknown payout numbers redirect to the error page.
                var porder = db.x_printmoney.FirstOrDefault(m => m.OrderNo == id);
                // A found payout still has to pass the owner check below.
                if (porder != null) {

                    // The shop that received the payout.
                    var shop = db.x_printshop.FirstOrDefault(m => m.Id == porder.PrintShopId);
                    // Only the shop whose openid matches the session openid may see the receipt.
                    if (shop != null && shop.WxOpenid == SessionHelper.GetSession(PubVar.SessionOpenId).ToString())
                    {

                        // Orders linked to this payout through Pmid, the same rows
                        // PubVar.SetPrintShopMoney was given.
                        ViewBag.orders = db.x_printorder.Where(m => m.Pmid == porder.Id).ToList();
                        // The payout record is the view model; the order list goes through
                        // ViewBag.
                        return View(porder);

                    }
                    else
                    {
                        // The message travels as the id route value to the Error action.
                        return Redirect("/Pay/Error/无权限查看收款订单详情");
                    }

                }
                else
                {
                    // Same route for an unknown payout number.
                    return Redirect("/Pay/Error/打款订单号错误");
                }

             }


           
        }

        #endregion

        /// <summary>
        /// Shows whatever message arrives as the id route value.
        /// </summary>
        public ActionResult Error(string id) {

            // The view reads the message from ViewBag.msg.
            ViewBag.msg = id;
            // Renders the default view for this action.
            return View();
        }

         /// <summary>
        /// 微信发送
        /// </summary>
        /// <param name="openId"></param>
        /// <param name="con"></param>
        private void WeixinSendText(string openId, string con)
        {
            // false asks for the cached access token instead of forcing a new one.
            var access_token_textmsg = Senparc.Weixin.MP.Containers.AccessTokenContainer.GetAccessToken(WxAppId, false);
            // Sends a plain text customer-service message to the openid.
            Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendText(access_token_textmsg, openId, con);
        }


        /// <summary>
        /// 微信发送图文信息
        /// </summary>
        /// <param name="weixinOpenId"></param>
        /// <param name="title"></param>
        /// <param name="con"></param>
        /// <param name="url"></param>
        private void WeixinSendNews(string weixinOpenId, string title, string con, string url)
        {
            // Same cached token lookup as WeixinSendText.
            var access_token_textmsg = Senparc.Weixin.MP.Containers.AccessTokenContainer.GetAccessToken(WxAppId, false);
            // A news message holding exactly one article built from the title, text and link.
            var messagedate = new List<Senparc.NeuChar.Entities.Article>()
            {
        new Senparc.NeuChar.Entities.Article {Title=title,Description=con,Url=url}
            };

            // Sends the article list as a customer-service news message.
            Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendNews(access_token_textmsg, weixinOpenId, messagedate);
        }



    }
}
