/*
 * Each action copies the id from the request into ViewBag.Msg for its view, using a fixed default
 * message when id is null or empty. It then renders the view named after the action, so the
 * actions differ only in which view they show and, for Login, the default text.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    public class ErrorController : Controller
    {
        public ActionResult Index(string id)
        {
            // A request with id "abc" shows "abc", while an empty id shows the default.
            ViewBag.Msg = !string.IsNullOrEmpty(id) ? id : "错误";
            return View();
        }

        /// <summary>
        /// 微信外部错误
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Login(string id)
        {
            // Login is the only action whose default text differs from the others.
            ViewBag.Msg = !string.IsNullOrEmpty(id) ? id : "授权错误";
            return View();
        }

        public ActionResult ScanGetCoupon(string id)
        {
            ViewBag.Msg = !string.IsNullOrEmpty(id) ? id : "错误";
            return View();
        }

        public ActionResult ActivityCoupon(string id)
        {
            ViewBag.Msg = !string.IsNullOrEmpty(id) ? id : "错误";
            return View();
        }

        public ActionResult Print(string id)
        {
            ViewBag.Msg = !string.IsNullOrEmpty(id) ? id : "错误";
            return View();
        }
    }
}
