/*
 * Prices the files of a print order and shows the print settings page for one file. UpdateOrder
 * finds the order's printer by its Mac. It sets each file row's unit Price and Money, either from
 * the printer's price table (with page-count tiers) or from the printer's flat price, and saves.
 * It then applies an unexpired, unused coupon as free black-and-white pages and stores the order's
 * total and page counts. The file rows are re-read from the database after each save, so the
 * totals use the prices just written. GetOrderInfos returns an order's file rows as a loaded list,
 * and PrintSetting renders a file's settings only when the file belongs to an order of the
 * logged-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Drawing;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.Serialization.Json;
using App.Utils;
using SharePint.Context;
using SharePint.Code;
using System.Collections;
using Microsoft.Ajax.Utilities;
using Senparc.Weixin.MP.Entities.Request;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.Helpers;
using Senparc.NeuChar.Entities;

namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
        /// <summary>
        /// Recomputes and saves an order's file prices and total, then returns the total clamped to
        /// zero when negative. It returns 0 when the order, its printer or its file rows are
        /// missing. Each call opens its own context, so it sees only data already committed.
        /// </summary>
        private int UpdateOrder(int oid)
        {
            using (SPContext db = new SPContext())
            {
                y_order order = db.y_order.FirstOrDefault(m => m.Id == oid);
                if (order != null)
                {
                    // The order stores the printer's Mac in PrintNo; when no printer has that Mac,
                    // nothing is priced and the method returns 0.
                    x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == order.PrintNo);
                    if (print != null)
                    {
                        // Price rows for this printer; when there are none, the else branch below
                        // charges every file the printer's flat Price.
                        IQueryable<x_printprice> prices = db.x_printprice.Where(m => m.PrintId == print.Id);
                        if (prices.Any())
                        {
                            IQueryable<y_orderinfo> infos = db.y_orderinfo.Where(m => m.OrderId == oid);
                            if (infos.Any())
                            {
                                // AsEnumerable pulls the rows into memory so DistinctBy can run
                                // there; each item kept stands for one size, color and duplex
                                // combination, and only those three fields of it are used below.
                                IEnumerable<y_orderinfo> types = infos.AsEnumerable().DistinctBy(m => new
                                {
                                    Size = m.PagerType,
                                    Color = m.PagerColor,
                                    Duplex = m.PagerDuplex
                                });
                                foreach (y_orderinfo item in types)
                                {
                                    // All files sharing this combination; tiers are judged on
                                    // their combined pages, not on each file's own count.
                                    IQueryable<y_orderinfo> filetype = infos.Where(m => m.PagerType == item.PagerType && m.PagerColor == item.PagerColor && m.PagerDuplex == item.PagerDuplex);
                                    // Price row for this combination; when absent, the printer's
                                    // flat Price applies to the whole group.
                                    x_printprice price = prices.FirstOrDefault(m => m.PageSize == item.PagerType && m.PrintColor == item.PagerColor && m.Duplex == item.PagerDuplex);
                                    int pages = filetype.Sum(m => m.Pages);
                                    int p = print.Price;
                                    if (price != null)
                                    {
                                        p = price.Price;
                                        // Tiers are checked A, B, then C, and each later one that
                                        // qualifies overrides the earlier, so the last tier
                                        // reached wins; a tier price of 0 turns that tier off.
                                        // Example: PagesA 100 at 8 and PagesB 500 at 6 give 6 for
                                        // a 600-page group, 8 for a 200-page group, and plain
                                        // Price for 50 pages.
                                        if (pages >= price.PagesA && price.PriceA > 0)
                                        {
                                            p = price.PriceA;
                                        }
                                        if (pages >= price.PagesB && price.PriceB > 0)
                                        {
                                            p = price.PriceB;
                                        }
                                        if (pages >= price.PagesC && price.PriceC > 0)
                                        {
                                            p = price.PriceC;
                                        }
                                    }
                                    // Money is Pages times the unit price, e.g. 12 pages at 6
                                    // gives 72; PrintCopies does not enter this amount.
                                    foreach (y_orderinfo file in filetype)
                                    {
                                        file.Price = p;
                                        file.Money = file.Pages * p;
                                    }
                                }
                                // Saving here matters because the Sum calls below run as database
                                // queries over infos, and Money values not yet saved would not be
                                // counted.
                                db.SaveChanges();
                                // A coupon counts only when its row exists, ValidTime has not
                                // passed and IsUsed is 0; in every other case the total is simply
                                // the sum of file Money.
                                if (order.CouponId > 0)
                                {
                                    web_usercoupon cou = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                                    if (cou != null)
                                    {
                                        if (cou.ValidTime >= DateTime.Now && cou.IsUsed == 0)
                                        {
                                            // PrintSum is the number of free pages the coupon
                                            // grants.
                                            order.BlackOfferPages = cou.PrintSum;
                                            // Single-sided black-and-white files (黑白, 单面) absorb
                                            // the free pages first.
                                            IQueryable<y_orderinfo> ones = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面");
                                            if (ones.Any())
                                            {
                                                // Recorded counts are pages of single-sided
                                                // black-and-white files and of single-sided color
                                                // (彩色) files; double-sided pages enter neither
                                                // count.
                                                order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                // The first matching row's price is used as the rate
                                                // for all free single-sided pages.
                                                int sp = ones.FirstOrDefault().Price;
                                                int comsum = ones.Sum(m => m.Pages);
                                                // When single-sided pages cover the allowance,
                                                // exactly PrintSum pages are free; e.g. 20 pages at
                                                // 5 with PrintSum 10 takes 50 off the total.
                                                if (comsum >= cou.PrintSum)
                                                {
                                                    order.Money = infos.Sum(m => m.Money) - (sp * (cou.PrintSum));
                                                }
                                                else
                                                {
                                                    // Otherwise every single-sided page is free, and the
                                                    // leftover allowance passes to double-sided
                                                    // black-and-white (双面) files.
                                                    order.Money = infos.Sum(m => m.Money) - (sp * comsum);
                                                    IQueryable<y_orderinfo> twos = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "双面");
                                                    if (twos.Any())
                                                    {
                                                        // The leftover pages become double-sided units by
                                                        // halving and rounding up. Example: PrintSum 10
                                                        // minus 3 pages used leaves 7, which gives (7+1)/2 =
                                                        // 4 units; a leftover of 6 gives 3.
                                                        int lastcom = (cou.PrintSum - comsum);
                                                        if ((lastcom % 2) == 1)
                                                            lastcom = (lastcom + 1) / 2;
                                                        else
                                                            lastcom = lastcom / 2;
                                                        int sp2 = twos.FirstOrDefault().Price;
                                                        int lc = twos.Sum(m => m.Pages);
                                                        // No more than the double-sided pages actually
                                                        // present are discounted; e.g. with 4 units allowed
                                                        // but only 2 pages present, 2 × sp2 comes off.
                                                        if (lc >= lastcom)
                                                        {
                                                            order.Money = order.Money - (sp2 * (lastcom));
                                                        }
                                                        else
                                                        {
                                                            order.Money = order.Money - (sp2 * (lc));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no single-sided black-and-white files, the
                                                // whole allowance goes to double-sided
                                                // black-and-white files, halved and rounded up; e.g.
                                                // PrintSum 9 gives 5 units.
                                                IQueryable<y_orderinfo> twos = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "双面");
                                                if (twos.Any())
                                                {
                                                    int lastcom = cou.PrintSum;
                                                    if ((lastcom % 2) == 1)
                                                        lastcom = (lastcom + 1) / 2;
                                                    else
                                                        lastcom = lastcom / 2;
                                                    int sp2 = twos.FirstOrDefault().Price;
                                                    int lc = twos.Sum(m => m.Pages);
                                                    if (lc >= lastcom)
                                                    {
                                                        // The subtraction starts from the saved file Money
                                                        // total, because no single-sided discount was taken
                                                        // before it.
                                                        order.Money = infos.Sum(m => m.Money) - (sp2 * (lastcom));
                                                    }
                                                    else
                                                    {
                                                        order.Money = infos.Sum(m => m.Money) - (sp2 * (lc));
                                                    }
                                                }
                                                else
                                                {
                                                    // With neither kind of black-and-white file, the
                                                    // coupon takes nothing off.
                                                    order.Money = infos.Sum(m => m.Money);
                                                }
                                                order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            }
                                        }
                                        else
                                        {
                                            // Expired or already used coupon: no discount is
                                            // applied.
                                            order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            order.Money = infos.Sum(m => m.Money);
                                        }
                                    }
                                    else
                                    {
                                        // CouponId points to no coupon row: no discount is
                                        // applied.
                                        order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                        order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                        order.Money = infos.Sum(m => m.Money);
                                    }
                                }
                                else
                                {
                                    // Order has no coupon: the total is the plain sum of file
                                    // Money.
                                    order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                    order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                    order.Money = infos.Sum(m => m.Money);
                                }
                                // Pages times copies summed over black-and-white files. With
                                // Entity Framework, Sum over no rows throws because the database
                                // returns null for a non-nullable int, so the catch stores 0.
                                try
                                {
                                    order.BlackOfferPages = infos.Where(m => m.PagerColor == "黑白").Sum(m => m.Pages * m.PrintCopies);
                                }
                                catch (Exception)
                                {
                                    order.BlackOfferPages = 0;
                                }
                                // The same pages-times-copies sum over color (彩色) files, with the
                                // same fallback to 0.
                                try
                                {
                                    order.BlackOfferPages = infos.Where(m => m.PagerColor == "彩色").Sum(m => m.Pages * m.PrintCopies);
                                }
                                catch (Exception)
                                {
                                    order.BlackOfferPages = 0;
                                }

                                // Persists the order's total and counts; the file rows were saved
                                // before the coupon step.
                                db.SaveChanges();

                                // Only the returned value is clamped; a discount larger than the
                                // total stays negative in the stored Money.
                                return order.Money < 0 ? 0 : order.Money;
                            }
                        }
                        else
                        {
                            // This printer has no price rows.
                            IQueryable<y_orderinfo> infos = db.y_orderinfo.Where(m => m.OrderId == oid);
                            if (infos.Any())
                            {
                                // Every file gets the printer's flat price, whatever its size,
                                // color or duplex.
                                int p = print.Price;
                                foreach (var info in infos)
                                {
                                    info.Price = p;
                                    info.Money = info.Pages * p;
                                }
                                // Saved before the coupon step for the same reason as above: the
                                // totals below are summed in the database.
                                db.SaveChanges();
                                // From here on, the coupon and total logic is the same as in the
                                // tiered branch above.
                                if (order.CouponId > 0)
                                {
                                    web_usercoupon cou = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                                    if (cou != null)
                                    {
                                        if (cou.ValidTime >= DateTime.Now && cou.IsUsed == 0)
                                        {
                                            order.BlackOfferPages = cou.PrintSum;
                                            // As above, single-sided black-and-white files take
                                            // the free pages first, at the first matching row's
                                            // price.
                                            IQueryable<y_orderinfo> ones = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面");
                                            if (ones.Any())
                                            {
                                                order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                int sp = ones.FirstOrDefault().Price;
                                                int comsum = ones.Sum(m => m.Pages);
                                                if (comsum >= cou.PrintSum)
                                                {
                                                    order.Money = infos.Sum(m => m.Money) - (sp * (cou.PrintSum));
                                                }
                                                else
                                                {
                                                    order.Money = infos.Sum(m => m.Money) - (sp * comsum);
                                                    IQueryable<y_orderinfo> twos = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "双面");
                                                    if (twos.Any())
                                                    {
                                                        // Same round-up halving as above: a leftover of 5
                                                        // pages becomes 3 double-sided units.
                                                        int lastcom = (cou.PrintSum - comsum);
                                                        if ((lastcom % 2) == 1)
                                                            lastcom = (lastcom + 1) / 2;
                                                        else
                                                            lastcom = lastcom / 2;
                                                        int sp2 = twos.FirstOrDefault().Price;
                                                        int lc = twos.Sum(m => m.Pages);
                                                        if (lc >= lastcom)
                                                        {
                                                            order.Money = order.Money - (sp2 * (lastcom));
                                                        }
                                                        else
                                                        {
                                                            order.Money = order.Money - (sp2 * (lc));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                IQueryable<y_orderinfo> twos = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "双面");
                                                if (twos.Any())
                                                {
                                                    // The whole allowance goes to double-sided files;
                                                    // e.g. PrintSum 8 gives 4 units.
                                                    int lastcom = cou.PrintSum;
                                                    if ((lastcom % 2) == 1)
                                                        lastcom = (lastcom + 1) / 2;
                                                    else
                                                        lastcom = lastcom / 2;
                                                    int sp2 = twos.FirstOrDefault().Price;
                                                    int lc = twos.Sum(m => m.Pages);
                                                    if (lc >= lastcom)
                                                    {
                                                        order.Money = infos.Sum(m => m.Money) - (sp2 * (lastcom));
                                                    }
                                                    else
                                                    {
                                                        order.Money = infos.Sum(m => m.Money) - (sp2 * (lc));
                                                    }
                                                }
                                                else
                                                {
                                                    order.Money = infos.Sum(m => m.Money);
                                                }
                                                order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                                order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            }
                                        }
                                        else
                                        {
                                            order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                            order.Money = infos.Sum(m => m.Money);
                                        }
                                    }
                                    else
                                    {
                                        order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                        order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                        order.Money = infos.Sum(m => m.Money);
                                    }
                                }
                                else
                                {
                                    order.BlackPrintPages = infos.Where(m => m.PagerColor == "黑白" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                    order.ColorPrintPages = infos.Where(m => m.PagerColor == "彩色" && m.PagerDuplex == "单面").ToList().Sum(m => m.Pages);
                                    order.Money = infos.Sum(m => m.Money);
                                }
                                try
                                {
                                    // Pages times copies for black-and-white files; Sum over no
                                    // rows throws, and the catch stores 0.
                                    order.BlackOfferPages = infos.Where(m => m.PagerColor == "黑白").Sum(m => m.Pages * m.PrintCopies);
                                }
                                catch (Exception)
                                {
                                    order.BlackOfferPages = 0;
                                }
                                try
                                {
                                    order.BlackOfferPages = infos.Where(m => m.PagerColor == "彩色").Sum(m => m.Pages * m.PrintCopies);
                                }
                                catch (Exception)
                                {
                                    order.BlackOfferPages = 0;
                                }
                                // Saves the order's total and page counts.
                                db.SaveChanges();

                                return order.Money < 0 ? 0 : order.Money;
                            }
                        }
                    }
                }
            }
            // Reached when the order or printer is missing, or when the order has no file rows.
            return 0;
        }

        /// <summary>
        /// ToList runs the query before the context is disposed, so the caller receives loaded rows
        /// rather than a query tied to a closed context.
        /// </summary>
        private List<y_orderinfo> GetOrderInfos(int oid)
        {
            using (SPContext db = new SPContext())
            {
                return db.y_orderinfo.Where(m => m.OrderId == oid).ToList();
            }
        }

        /// <summary>
        /// Shows the print settings view for one order file and passes the order's printer Mac in
        /// ViewBag.mac.
        /// </summary>
        public ActionResult PrintSetting(int id)
        {
            using (SPContext db = new SPContext())
            {
                // The logged-in user is looked up by the open id stored in session.
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                y_orderinfo fileInfo = db.y_orderinfo.FirstOrDefault(m => m.Id == id);
                if (fileInfo != null)
                {
                    // Matching on both UserId and the file's OrderId means a user can open only
                    // the files of their own orders.
                    y_order order = db.y_order.FirstOrDefault(m => m.UserId == user.Id && m.Id == fileInfo.OrderId);
                    if (order != null)
                    {
                        ViewBag.mac = order.PrintNo;
                        return View(fileInfo);
                    }
                    else
                    {
                        // The error page message reads: no permission to operate on this file's
                        // print information.
                        return Redirect("/Error/Print/无权操作该文件打印信息");
                    }
                }
                else
                {
                    // The error page message reads: the order file has been deleted.
                    return Redirect("/Error/Print/订单文件已删除");
                }
            }
        }
    }
}
