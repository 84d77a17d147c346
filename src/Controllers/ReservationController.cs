/*
 * Serves the reservation pages; each action first runs PubVar.UserLoginState with its own path,
 * then renders its view.
 */
using SharePint.Code;
using System;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    /// <summary>
    /// 预约功能
    /// </summary>
    public class ReservationController : Controller
    {
        public ActionResult Index()
        {
            PubVar.UserLoginState("/Reservation/Index");

            return View();
        }


        public ActionResult SelectPrintShop()
        {
            PubVar.UserLoginState("/Reservation/SelectPrintShop");

            return View();
        }

    }
}
