/*
 * Configures the MVC application at startup and screens each incoming request. Application_Start
 * loads log4net and settings, builds the Unity container, then adds the error, HTTPS, audit and
 * anti-forgery filters. On each request, BeginRequest works out the client IP. For paths other
 * than error pages and static folders, it redirects IPs whose bad-request count has reached the
 * limit and addresses that MaxMindSecurity.IsValidIndianIp rejects. It then attaches a GUID
 * tracker id and the IP as request headers and log4net context properties. EndRequest strips the
 * IP header again, and Session_Start reconciles the session tracker id with the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using Amazon;
using log4net;
using log4net.Config;
using PaymentGateway.App_Start;
using PaymentGateway.Handler;
using PaymentGateway.Helper;
using Shared.DbCalls;
using Shared.Extensions;
using Shared.Helper;

namespace PaymentGateway
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            XmlConfigurator.Configure();
            // AWS SDK clients created later use this region unless given their own.
            AWSConfigs.AWSRegion = "ap-south-1";
            Logger.monitoringLogger = LogManager.GetLogger("Pg");
            // Live mode is on only when the setting is exactly "Live".
            Environments.IsLive = Environments.ReadAppSettings("Running", "")=="Live" ;
            // The fallback of 5 applies only when the setting comes back null; a non-numeric value
            // makes int.Parse throw and stops startup.
            Environments.MaxAllowedFakeHits = int.Parse(Environments.ReadAppSettings("MaxBadIpCount", "")??"5");
            AreaRegistration.RegisterAllAreas();
            // Builds the container and sets the MVC dependency resolver, ahead of the service
            // lookups below.
            UnityConfig.RegisterComponents();
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RequireHttps.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            // The same audit trail instance is shared by the audit filter and the anti-forgery
            // filter.
            IAuditTrial auditTrial = DI.GetService<IAuditTrial>();
            GlobalFilters.Filters.Add(new UserAuditFilter(auditTrial));
            IBadRequestCounter _badRequestCounter= DI.GetService<IBadRequestCounter>();
            GlobalFilters.Filters.Add(new AntiForgeryAttribute(auditTrial, _badRequestCounter));
            // Together with the Server header removal in Application_PreSendRequestHeaders, this
            // keeps framework identity headers out of responses.
            MvcHandler.DisableMvcResponseHeader = true;
            ConfigureAntiForgeryTokens();
        }

        private void LogIncomingRequest(HttpRequest req)
        {
            string refererUrl = req?.UrlReferrer?.AbsoluteUri;
            Logger.LogData("GlobalAsax Referrer URL ", refererUrl, "req.querystring", req?.QueryString?.ToJson());
        }

        protected void Application_BeginRequest(Object source, EventArgs e)
        {
            HttpRequest Req = HttpContext.Current.Request;
            // The IP is read once here and reused for the ban check, the location check and the
            // UserIp header.
            string ipAddress = GetIpAddressOfUser();
            LogIncomingRequest(Req);
            // Error pages and static paths skip the ban and location checks, so the redirects to
            // /ErrorHandler are not screened again.
            if (ValidateUrl(Req))
            {
                int banRequestCount = DI.GetService<IBadRequestCounter>().GetBadRequestCount(ipAddress);
                // Example: with MaxAllowedFakeHits 5, an IP whose counter has reached 5 is
                // redirected, while one at 4 passes.
                if (banRequestCount >= Environments.MaxAllowedFakeHits)
                {
                    Logger.Error( $"Application_BeginRequest ->Application_BeginRequest->ValidateUrl banRequestCount {banRequestCount}");
                    // Passing true ends the response here, so nothing after this line runs for a
                    // banned IP.
                    Response.Redirect("~/ErrorHandler/UnAuthorized", true);
                }
                if (!string.IsNullOrEmpty(Req.CurrentExecutionFilePath))
                {
                    HandleNonIndianUser(ipAddress);
                }
            }

            string sTrackerId = string.Empty;
            // Retrieve TrackerId from session
            if (HttpContext.Current.Session != null && HttpContext.Current.Session["sTrackerId"] != null)
            {
                sTrackerId = Session["sTrackerId"].ToString();
            }
            if (HttpContext.Current.Request.Headers != null)
            {
                // Falls back to a fresh GUID when the session holds no usable GUID, so every
                // request carries a tracker id.
                if (!IsValidGuid(sTrackerId))
                {
                    string sIntegrationTransactionId = null;
                    if (HttpContext.Current.Session != null && HttpContext.Current.Session["sTrackerId"] != null)
                    {
                        sIntegrationTransactionId = Session["sTrackerId"]?.ToString();
                    }
                    sTrackerId = IsValidGuid(sIntegrationTransactionId) ? sIntegrationTransactionId : Guid.NewGuid().ToString();
                }
                // Headers.Add appends, so a trackerId the client already sent stays alongside this
                // value rather than being replaced.
                Req.Headers.Add("trackerId", sTrackerId);
                Req.Headers.Add("UserIp", ipAddress);
                // These log4net properties let log layouts print the tracker id and the URL with
                // user agent on each entry made for this request.
                LogicalThreadContext.Properties["activityid"] = sTrackerId;
                LogicalThreadContext.Properties["requestinfo"] = Req?.RawUrl + ", " + Req?.UserAgent;
            }
        }

        private string GetIpAddressOfUser()
        {
            var forwardedFor = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (forwardedFor == null)
            {
                return System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            var ip = forwardedFor.Split(',');
            if (ip.Length > 0)
            {
                var result = ip[ip.Length - 1].Trim();
                if (result.ToLower().Contains("trace"))
                    return Regex.Replace(result, "trace", "", RegexOptions.IgnoreCase);
                return result;
            }
            var clientIp = ip.FirstOrDefault(f =>
               IPAddress.TryParse(f, out IPAddress clientIpAddress) &&
               clientIpAddress.AddressFamily != AddressFamily.InterNetwork);

            return clientIp;
        }



        /// <summary>
        /// The prefix checks are case-sensitive, so "/scripts" would still be screened.
        /// </summary>
        private static bool ValidateUrl(HttpRequest Req)
        {
            return (!Req.CurrentExecutionFilePath.StartsWith("/ErrorHandler") &&
                                !Req.CurrentExecutionFilePath.StartsWith("/Scripts") &&
                                !Req.CurrentExecutionFilePath.StartsWith("/assets") &&
                                !Req.CurrentExecutionFilePath.StartsWith("/Content"));
        }
        private bool IsValidGuid(string sTrackerId)
        {
            // Null, empty, unparseable and all-zero GUIDs are rejected.
            return (!string.IsNullOrEmpty(sTrackerId) && Guid.TryParse(sTrackerId, out Guid guid) && guid != System.Guid.Empty);
        }
        protected void Session_Start(object sender, EventArgs e)
        {
            // A new session stores the request's trackerId header; if the session already holds a
            // different id, that id is appended as another trackerId value.
            string trackerId = HttpContext.Current.Request?.Headers?["trackerId"]?.ToString();
            if (Session["sTrackerId"] == null)
            {
                Session["sTrackerId"] = trackerId;
            }
            else if (!(Session["sTrackerId"].ToString() == trackerId))
            {
                HttpContext.Current.Request?.Headers?.Add("trackerId", Session["sTrackerId"].ToString());
            }
        }

        private void HandleNonIndianUser(string ipAddress)
        {
            // Addresses the lookup rejects are logged, and the redirect with true ends the
            // request.
            bool isIndianIp = MaxMindSecurity.IsValidIndianIp(ipAddress);
            if (!isIndianIp)
            {
                Logger.Error("Application_BeginRequest ->HandleNonIndianUser-> ipAddress " + ipAddress);
                Response.Redirect("~/ErrorHandler/UnAuthorized", true);
            }
        }
        protected void Application_EndRequest(object source, EventArgs e)
        {
            HttpRequest Req = HttpContext.Current.Request;
            // Removes the UserIp header added in Application_BeginRequest once the request
            // finishes.
            if (Req.Headers.AllKeys.Contains("UserIp")) { Req.Headers.Remove("UserIp"); }
        }

        protected void Application_PreSendRequestHeaders()
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Headers.Remove("Server");
            }
        }

        protected void Application_Error()
        {
            // The error is logged but not cleared, so ASP.NET's normal error handling still runs
            // afterwards.
            Exception exception = Server.GetLastError();
            Logger.Error("Application Error", exception);
        }
        private static void ConfigureAntiForgeryTokens()
        {
            // SuppressXFrameOptionsHeader stops the anti-forgery helper from adding its own
            // X-Frame-Options header.
            AntiForgeryConfig.CookieName = "f";
            AntiForgeryConfig.SuppressXFrameOptionsHeader = true;
        }
    }
}
