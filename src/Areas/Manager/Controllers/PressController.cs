/*
 * Manager-area controller whose single action renders its view without any model, query or login
 * check.
 */
using App.Utils;
using PagedList;
using SharePint.Content.Settings;
using SharePint.Context;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public class PressController : Controller
    {
        public ActionResult PressList()
        {
            return View();
        }
    }
}
