/*
 * Adds the custom error handler to the global MVC filter list at application start.
 */
using System.Web.Mvc;
using PaymentGateway.Handler;

namespace PaymentGateway
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new CustomErrorHandler());

        }
    }
}
