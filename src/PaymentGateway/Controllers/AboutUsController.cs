/*
 * Serves the static about-us pages: Index renders its default view, while Privacy and
 * TermsAndConditions render their views by explicit name.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class AboutUsController : Controller
    {
        // GET: AboutUs
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Privacy()
        {
            return View("Privacy");
        }
        public ActionResult TermsAndConditions()
        {
            return View("TermsAndConditions");
        }
    }
}
