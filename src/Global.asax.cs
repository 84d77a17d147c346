using System.Web.Mvc;
using System.Web.Routing;

namespace SharePint
{
    /// <summary>
    /// The web application: registers the areas and the routes at start.
    /// </summary>
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
