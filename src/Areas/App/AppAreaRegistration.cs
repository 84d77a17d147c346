/*
 * Maps App/{controller}/{action}/{id} only to controllers in SharePint.Areas.App.Controllers and
 * defaults to Api/Index, so controllers of the same name in other namespaces are not picked by
 * this route.
 */
using System.Web.Mvc;

namespace SharePint.Areas.App
{
    public class AppAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "App";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "App_default",
                "App/{controller}/{action}/{id}",
                new { controller = "Api", action = "Index", id = UrlParameter.Optional },
                new[] { "SharePint.Areas.App.Controllers" }
            );
        }
    }
}
