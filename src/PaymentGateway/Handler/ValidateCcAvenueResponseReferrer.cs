/*
 * Action filter that lets an action run only when the request carries a referrer allowed for the
 * current environment. A missing referrer is always refused. On live, any referrer other than the
 * payment provider's two exact root URLs is also refused. Each refusal records a bad request for
 * the caller's IP, logs it, and redirects to the unauthorized error page. Outside live, any
 * non-empty referrer passes.
 */
using Shared.Helper;
using Shared.Models;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    public class ValidateCcAvenueResponseReferrer : ActionFilterAttribute
    {
        private readonly IBadRequestCounter requestCounter;
        private readonly IEmailHelper emailHelper;

        public ValidateCcAvenueResponseReferrer(IBadRequestCounter _requestCounter, IEmailHelper EmailHelper)
        {
            emailHelper = EmailHelper;
            requestCounter = _requestCounter;
        }


        /// <summary>
        /// The parameterless form is the one used when the filter is applied as an attribute, and
        /// it resolves both services from the DI container.
        /// </summary>
        public ValidateCcAvenueResponseReferrer() : this(DI.GetService<IBadRequestCounter>(), DI.GetService<IEmailHelper>()) { }
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var urlValue = filterContext?.HttpContext?.Request?.UrlReferrer?.AbsoluteUri;
            if (string.IsNullOrEmpty(urlValue))
            {
                LogData("Null", urlValue);
                filterContext.Result = new RedirectResult("~/ErrorHandler/UnAuthorized");
                return;
            }
            // The comparison is exact, so on live a referrer with a path or query string fails.
            if (!Environments.IsLive || (Environments.IsLive && (urlValue == "https://ccavenue.com/" || urlValue == "https://test.ccavenue.com/")))
            {
                base.OnActionExecuting(filterContext);
                return;
            }

            LogData("Incorrect", urlValue);
            filterContext.Result = new RedirectResult("~/ErrorHandler/UnAuthorized");
        }
        private void LogData(string errorType, string urlValue)
        {
            var errorCode = requestCounter.InsertBadRequest(Environments.GetUserIpAddress);
            Logger.Error(string.Format("ValidateCcAvenueResponseReferrer referrer {0} IP Address:{1} Bad Counter is {2} With errorCode {3} absoluteUri {4}", errorType, Environments.GetUserIpAddress, errorCode, Environments.GetUserTrackerId, urlValue));
        }
    }
}
