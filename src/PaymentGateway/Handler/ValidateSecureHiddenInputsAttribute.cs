/*
 * Checks the posted form before an MVC action runs. If any named field is absent or empty, it
 * records a bad request against the caller's IP, logs the missing names with the returned count
 * and tracker id, and puts a redirect in place of the action's result.
 */
using Shared.Helper;
using System.Linq;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    /// <summary>
    /// A post missing any of the named hidden inputs counts a bad request and goes to the UnAuthorized page.
    /// </summary>
    public class ValidateSecureHiddenInputsAttribute : ActionFilterAttribute
    {
        private readonly string[] hiddenInputKeys;

        public ValidateSecureHiddenInputsAttribute(params string[] hiddenInputKeys)
        {
            this.hiddenInputKeys = hiddenInputKeys;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var form = filterContext.HttpContext.Request.Form;
            // Only null or empty values fail, so a field that holds just spaces passes. Example:
            // keys ("A", "B") with only B posted lists "A".
            var missing = hiddenInputKeys.Where(key => string.IsNullOrEmpty(form[key])).ToList();
            if (missing.Any())
            {
                // The IP is read from the "UserIp" request header, so it is null when that header
                // was not set.
                var badCounter = DI.GetService<IBadRequestCounter>().InsertBadRequest(Environments.GetUserIpAddress);
                Logger.Error($"ValidateSecureHiddenInputs missing {string.Join(",", missing)} IP Address:{Environments.GetUserIpAddress} Bad Counter is {badCounter} With errorCode {Environments.GetUserTrackerId}");
                filterContext.Result = new RedirectResult("~/ErrorHandler/UnAuthorized");
                // A Result set in OnActionExecuting stops MVC from running the action, and
                // returning here skips the base call.
                return;
            }
            base.OnActionExecuting(filterContext);
        }
    }
}
