/*
 * Global MVC exception filter that turns an unhandled action exception into a generic error page
 * after logging it and sending an exception email. The email helper is resolved from the service
 * locator in the constructor.
 */
using Shared.Extensions;
using Shared.Helper;
using System;
using System.Web.Mvc;

namespace PaymentGateway.Handler
{
    public class CustomErrorHandler : HandleErrorAttribute
    {
        private readonly IEmailHelper emailHelper;

        public CustomErrorHandler()
        {
            emailHelper = DI.GetService<IEmailHelper>();
        }

        public override void OnException(ExceptionContext filterContext)
        {
            Exception exception = filterContext.Exception;
            // Marking it handled stops MVC from passing the exception on, so the view set below is
            // rendered instead.
            filterContext.ExceptionHandled = true;
            Logger.Error("Global Exception Occurred", exception);
            emailHelper.RunAsync(exception.GetExceptionMessages(), "CustomErrorHandler OnException", Shared.Models.Enum.EmailType.EXCEPTION);
            var result = new ViewResult
            {
                ViewName = "~/Views/ErrorHandler/Index.cshtml"
            };
            result.ViewBag.Error = "Error Occur While Processing Your Request Please Check After Some Time";
            filterContext.Result = result;
        }


    }
}
