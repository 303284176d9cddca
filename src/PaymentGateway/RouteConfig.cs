/*
 * Maps URLs to controllers in order: "pay/{id}" goes to pay/Index, paths of up to two segments
 * take the Home route, and longer paths fall to the four-segment Default route.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace PaymentGateway
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "pay",
                url: "pay/{id}",
                defaults: new { controller = "pay", action = "Index", id = UrlParameter.Optional }
            );

            routes.MapRoute(
                name: "Home",
                url: "{controller}/{action}/",
                defaults: new { controller = "Home", action = "Index" }
            );
            // Only three- or four-segment URLs reach this route; e.g. "/Payment/Index/7/42" sets
            // profileId 7 and transactionRequestId 42.
            routes.MapRoute(
    name: "Default",
     url: "{controller}/{action}/{profileId}/{transactionRequestId}",
     defaults: new { controller = "Payment", action = "Index", profileId = "", transactionRequestId = "" }
 );
           
        }
    }
}
