/*
 * Static holder for a global MVC filter registration method that receives the application's filter
 * collection.
 */
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using NWebsec.Mvc.HttpHeaders;

namespace PaymentGateway.App_Start
{
    public static class RequireHttps
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
        }
    }
}
