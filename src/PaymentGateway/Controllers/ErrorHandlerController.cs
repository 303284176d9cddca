/*
 * Shows error pages: Index renders the error view, and NotFound and UnAuthorized render that same
 * Index view rather than views of their own.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class ErrorHandlerController : Controller
    {
        // GET: ErrorHandler
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult NotFound()
        {
            return View("Index");
        }
        public ActionResult UnAuthorized()
        {
            return View("Index");
        }
    }
}
