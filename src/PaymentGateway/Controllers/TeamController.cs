/*
 * Serves the team page by rendering its default Index view.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class TeamController : Controller
    {
        // GET: Team
        public ActionResult Index()
        {
            return View();
        }
    }
}
