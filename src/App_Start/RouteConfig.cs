using System.Web.Mvc;
using System.Web.Routing;

namespace SharePint
{
    public class RouteConfig
    {
        /// <summary>
        /// The root route serves only SharePint.Controllers; the areas hold controllers of the same names.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                new[] { "SharePint.Controllers" }
            );
        }
    }
}
