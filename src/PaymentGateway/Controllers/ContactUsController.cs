/*
 * Serves the contact page by rendering its default Index view, with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class ContactUsController : Controller
    {
        // GET: ContactUs
        public ActionResult Index()
        {
            return View();
        }
    }
}
