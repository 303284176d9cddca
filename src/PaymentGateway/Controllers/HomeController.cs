/*
 * Renders the home page only when it is requested on the local host or on the site's own domain
 * names. Requests on any other host are redirected to the Pay controller's Index action.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class HomeController : Controller
    {
        // GET: Home
        public ActionResult Index()
        {
            var host = Request.Url.Host;
            if (host == "localhost"|| host == "misavan.online"|| host == "www.misavan.online")
            {
                return View();
            }
            else
            {
                return RedirectToAction("Index", "Pay");
            }
            
        }

    }
}
