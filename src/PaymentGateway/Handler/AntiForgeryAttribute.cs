/*
 * Checks the anti-forgery token on POST requests to the payment controller and records each
 * failure before letting it propagate. OnAuthorization filters by HTTP method and controller name,
 * then hands the check to MVC's ValidateAntiForgeryTokenAttribute. When that throws, it bumps the
 * per-IP bad-request counter, writes an audit row through TriggerAuditLog and logs both, then
 * rethrows so the request still fails. The audit and counter services come in through the
 * constructor.
 */
using Newtonsoft.Json;
using PaymentGateway.Controllers;
using Shared.DbCalls;
using Shared.Extensions;
using Shared.Models.Handlers;
using System;
using System.Linq;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    public class AntiForgeryAttribute : IAuthorizationFilter
    {
        private readonly IAuditTrial auditTrial;
        private readonly IBadRequestCounter requestCounter;

        public AntiForgeryAttribute(IAuditTrial _auditTrial, IBadRequestCounter _requestCounter)
        {
            auditTrial = _auditTrial;
            requestCounter = _requestCounter;
        }

        public void OnAuthorization(AuthorizationContext authorizationContext)
        {

            var request = authorizationContext.RequestContext.HttpContext.Request;

            // Non-POST requests return at once, so the token is enforced for POST only.
            if (request.HttpMethod != "POST")
            {
                return;
            }

            string controllerName = authorizationContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            // The match is a prefix test against the type name: "MakePayment" passes because
            // "MakePaymentController" starts with it, while controllers whose names are not such a
            // prefix return without a check.
            if (string.IsNullOrEmpty(controllerName) || !typeof(MakePaymentController).Name.StartsWith(controllerName))
            {
                return;
            }

            try
            {
                // The built-in attribute throws when the form token and cookie token are missing
                // or do not match; returning normally means the token was accepted.
                new ValidateAntiForgeryTokenAttribute().OnAuthorization(authorizationContext);

            }
            catch (Exception exception)
            {
                var errorCode = Shared.Helper.Environments.GetUserTrackerId;
                var badCounter = requestCounter.InsertBadRequest(Shared.Helper.Environments.GetUserIpAddress);

                var auditTB = TriggerAuditLog(authorizationContext, errorCode);
                Shared.Helper.Logger.Error("errorCode " + errorCode + " " + auditTB.PageAccessed);
                Shared.Helper.Logger.Error($"OnAuthorization IP Address:{Shared.Helper.Environments.GetUserIpAddress} Bad Counter is {badCounter} With errorCode {errorCode}", exception);
                // A bare throw keeps the original exception and stack trace, so the request still
                // fails after the counting and logging above.
                throw;
            }
        }

        /// <summary>
        /// Builds and stores an audit row for the rejected request and returns it so the caller can
        /// log its URL. BodyData is a concatenation: the parameter names as a JSON array, then the
        /// Params dictionary as JSON, then the tracker id, e.g. ["amount"]{"amount":"10"}T1.
        /// </summary>
        private AuditTB TriggerAuditLog(AuthorizationContext filterContext, string errorCode)
        {
            AuditTB auditData = new AuditTB();
            auditData.BodyData = string.Empty;

            string actionName = filterContext.ActionDescriptor.ActionName;
            string controllerName = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            var request = filterContext.HttpContext.Request;
            auditData.UserID = Shared.Helper.Environments.GetUserTrackerId;

            // Session is dereferenced directly, so this line needs HttpContext.Current and its
            // Session to be present.
            auditData.SessionID = System.Web.HttpContext.Current.Session.SessionID;
            auditData.IPAddress = Shared.Helper.Environments.GetUserIpAddress;
            auditData.PageAccessed = request.RawUrl;
            auditData.RequestedOn = DateTime.Now;
            auditData.ControllerName = controllerName;
            auditData.ActionName = actionName;

            if (filterContext.ActionDescriptor.GetParameters() != null && filterContext.ActionDescriptor.GetParameters().Any())
            {
                auditData.BodyData = Newtonsoft.Json.JsonConvert.SerializeObject(filterContext.ActionDescriptor.GetParameters().Select(p => p.ParameterName));
            }
            if (filterContext.HttpContext.Request.Params != null && filterContext.HttpContext.Request.Params.Count > 0)
            {
                auditData.BodyData += Newtonsoft.Json.JsonConvert.SerializeObject(filterContext.HttpContext.Request.Params.ToDictionary());
            }
            auditData.BodyData += errorCode;
            auditData.ThreatScore = 10;

            auditData.Headers = Newtonsoft.Json.JsonConvert.SerializeObject(filterContext.HttpContext.Request.Headers.ToDictionary());

            auditTrial.InsertAuditTrail(auditData);
            return auditData;
        }

    }
}
