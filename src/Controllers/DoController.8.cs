using System.Web.Mvc;

namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
    }
}
