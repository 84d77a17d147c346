/*
 * Maps Manager/{controller}/{action}/{id} only to SharePint.Areas.Manager.Controllers, so a bare
 * /Manager URL opens Admin/Index, and controllers of the same name in other namespaces are not
 * used.
 */
using System.Web.Mvc;

namespace SharePint.Areas.Manager
{
    public class ManagerAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Manager";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "Manager_default",
                "Manager/{controller}/{action}/{id}",
                new { controller = "Admin", action = "Index", id = UrlParameter.Optional },
                new[] { "SharePint.Areas.Manager.Controllers" }
            );
        }
    }
}
