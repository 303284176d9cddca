/*
 * Writes two audit rows around each filtered action and logs how long it took. OnActionExecuting
 * stores the URL, controller, action, serialized arguments and headers, then places a started
 * Stopwatch in HttpContext.Items. OnActionExecuted takes that Stopwatch back out, logs the elapsed
 * milliseconds and writes a second row recording whether an exception was handled or the action
 * was cancelled. GenerateBaseAuditData fills the user, session, IP and time fields both rows
 * share.
 */
using Newtonsoft.Json;
using Shared.DbCalls;
using Shared.Extensions;
using Shared.Helper;
using Shared.Models.Handlers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    public class UserAuditFilter : ActionFilterAttribute
    {
        private readonly IAuditTrial auditTrial;
        private const string StopwatchKey = "AuditStopWatch";

        public UserAuditFilter(IAuditTrial _auditTrial)
        {
            auditTrial = _auditTrial;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            AuditTB auditData = GenerateBaseAuditData();
            string actionName = filterContext.ActionDescriptor.ActionName;
            string controllerName = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            var request = filterContext.HttpContext.Request;
            auditData.PageAccessed = request.RawUrl;

            auditData.ControllerName = controllerName;
            auditData.ActionName = actionName;

            if (filterContext.ActionParameters != null && filterContext.ActionParameters.Any())
            {
                // Serializes the bound argument values keyed by parameter name, e.g.
                // {"amount":10}; BodyData stays unset when the action takes no arguments.
                auditData.BodyData = Newtonsoft.Json.JsonConvert.SerializeObject(filterContext.ActionParameters);
            }

            auditData.Headers = Newtonsoft.Json.JsonConvert.SerializeObject(filterContext.HttpContext.Request.Headers.ToDictionary());

            auditTrial.InsertAuditTrail(auditData);


            var stopwatch = Stopwatch.StartNew();
            // Items.Add requires the key to be absent; OnActionExecuted removes it again, so each
            // request starts fresh.
            filterContext.HttpContext.Items.Add(StopwatchKey, stopwatch);

            Logger.Info(string.Format("Executing controller {0}, action {1}", filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, filterContext.ActionDescriptor.ActionName));
            base.OnActionExecuting(filterContext);
        }

        private static AuditTB GenerateBaseAuditData()
        {
            AuditTB auditData = new AuditTB();
            auditData.UserID = Shared.Helper.Environments.GetUserTrackerId;
            // Null-conditional access leaves SessionID null when there is no current context or
            // session.
            auditData.SessionID = System.Web.HttpContext.Current?.Session?.SessionID;
            auditData.IPAddress = Shared.Helper.Environments.GetUserIpAddress;

            auditData.RequestedOn = DateTime.Now;
            return auditData;
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // The pattern test skips timing when no Stopwatch was stored, yet the second audit row
            // is written either way.
            if (filterContext.HttpContext.Items[StopwatchKey] is Stopwatch stopwatch)
            {
                stopwatch.Stop();
                var time = stopwatch.ElapsedMilliseconds;
                Logger.Info(string.Format("Finished executing controller {0},action {1} -time spent {2}", filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, filterContext.ActionDescriptor.ActionName, time));
                filterContext.HttpContext.Items.Remove(StopwatchKey);
            }
            var auditData = GenerateBaseAuditData();
            auditData.BodyData = $"OnResultExecuted-> Exception Handled: {filterContext.ExceptionHandled} IsCancelled: {filterContext.Canceled}";
            auditTrial.InsertAuditTrail(auditData);

            base.OnActionExecuted(filterContext);
        }
    }
}
