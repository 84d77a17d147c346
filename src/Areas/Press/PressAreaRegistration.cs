/*
 * Maps Press/{controller}/{action}/{id} only to the Press area's controller namespace. A bare
 * /Press URL opens Admin/Login, the page PressViewLogin redirects to when no press user matches.
 */
using System.Web.Mvc;

namespace SharePint.Areas.Press
{
    public class PressAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Press";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "Press_default",
                "Press/{controller}/{action}/{id}",
                new { controller = "Admin", action = "Login", id = UrlParameter.Optional },
                new[] { "SharePint.Areas.Press.Controllers" }
            );
        }
    }
}
