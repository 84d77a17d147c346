/*
 * Registers the PrintShop MVC area with one route, PrintShop/{controller}/{action}/{id}. It
 * defaults to the Admin controller's Login action with an optional id, and looks up controllers
 * only in the area's Controllers namespace.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace SharePint.Areas.PrintShop
{
    public class PrintShopAreaRegistration : AreaRegistration 
    {
        public override string AreaName
        {
            get
            {
                return "PrintShop";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "PrintShop_default",
                "PrintShop/{controller}/{action}/{id}",
                new { controller = "Admin", action = "Login", id = UrlParameter.Optional },
                new[] { "SharePint.Areas.PrintShop.Controllers" }
            );
        }
    }
}
