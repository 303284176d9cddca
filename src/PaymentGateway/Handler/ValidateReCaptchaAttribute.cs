/*
 * Checks the reCAPTCHA token posted with a form before the action runs. OnActionExecuting reads
 * the g-recaptcha-response field, sends it to the siteverify endpoint through ReCaptchaVerify and
 * deserializes the reply into ResponseToken. A missing token or a failed call increments the
 * per-IP bad-request counter. When Success is not true, a message goes into TempData under
 * InvalidCaptcha.
 */
using Newtonsoft.Json;
using Shared.Helper;
using System;
using System.Net.Http;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    public class ValidateReCaptchaAttribute : ActionFilterAttribute
    {
        private readonly IBadRequestCounter requestCounter;

        public ValidateReCaptchaAttribute(IBadRequestCounter _requestCounter)
        {
            requestCounter = _requestCounter;
        }
        /// <summary>
        /// The parameterless constructor lets the attribute be applied as [ValidateReCaptcha],
        /// pulling the counter from the service locator.
        /// </summary>
        public ValidateReCaptchaAttribute() : this(DI.GetService<IBadRequestCounter>())
        {
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Starts with Success false, so an empty token or a null verify result both fall into
            // the failure branch below.
            ResponseToken responseToken = new ResponseToken();
            string captchaToken = filterContext?.HttpContext?.Request?.Form?["g-recaptcha-response"];

            if (string.IsNullOrEmpty(captchaToken))
            {
                var badCounter = requestCounter.InsertBadRequest(Shared.Helper.Environments.GetUserIpAddress);
                Logger.Error($"ValidateReCaptchaAttribute IP Address:{Shared.Helper.Environments.GetUserIpAddress} Bad Counter is {badCounter} With errorCode {Shared.Helper.Environments.GetUserTrackerId}");
            }
            else
            {

                string result = ReCaptchaVerify(captchaToken);
                if (result != null)
                {
                    responseToken = JsonConvert.DeserializeObject<ResponseToken>(result);
                }
            }


            if (!responseToken.Success)
            {
                // No Result is set here, so execution continues to the action after the message is
                // stored.
                AddErrorAndRedirectToGetAction(filterContext);
            }

            base.OnActionExecuting(filterContext);
        }

        /// <summary>
        /// Returns the raw JSON reply, or null when the call throws, after counting that failure
        /// against the caller's IP. The request blocks on .Result.
        /// </summary>
        public string ReCaptchaVerify(string responseToken)
        {
            string url = "https://www.google.com/recaptcha/api/siteverify" +
            "?secret=" + Shared.Helper.Environments.RecapthaSecretKey +
            "&response=" + responseToken;

            string result = null;
            using (var client = new HttpClient())
            {
                try
                {
                    result = client.GetStringAsync(url).Result;
                }
                catch (Exception exception)
                {
                    var badCounter = requestCounter.InsertBadRequest(Shared.Helper.Environments.GetUserIpAddress);
                    Logger.Error($"ReCaptchaVerify IP Address:{Shared.Helper.Environments.GetUserIpAddress} Bad Counter is {badCounter} With errorCode {Shared.Helper.Environments.GetUserTrackerId}", exception);
                }
            }
            return result;
        }

        private static void AddErrorAndRedirectToGetAction(ActionExecutingContext filterContext, string message = null)
        {
            filterContext.Controller.TempData["InvalidCaptcha"] = message ?? "Invalid Captcha! The form cannot be submitted.";
        }

        /// <summary>
        /// Json.NET matches property names case-insensitively, so "success" maps to Success and
        /// "challenge_ts" to Challenge_TS.
        /// </summary>
        public class ResponseToken
        {
            public bool Success { get; set; }
            public float Score { get; set; }
            public string Action { get; set; }
            public DateTime Challenge_TS { get; set; }
            public string HostName { get; set; }
            public object ErrorCodes { get; set; }
        }
    }
}
