// Stand-in for NWebsec.Mvc's header attributes (not served on NuGet): each sets its response header.
using System.Web.Mvc;

namespace NWebsec.Mvc.HttpHeaders
{
    public abstract class HttpHeaderAttribute : ActionFilterAttribute
    {
        protected abstract void SetHeaders(System.Web.HttpResponseBase response);

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            SetHeaders(filterContext.HttpContext.Response);
            base.OnActionExecuted(filterContext);
        }
    }

    public class SetNoCacheHttpHeadersAttribute : HttpHeaderAttribute
    {
        protected override void SetHeaders(System.Web.HttpResponseBase response)
        {
            // ASP.NET sends this as "no-cache, no-store", without the must-revalidate that
            // NWebsec's attribute also sends.
            response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            response.Cache.SetNoStore();
            response.AppendHeader("Pragma", "no-cache");
            response.AppendHeader("Expires", "-1");
        }
    }

    public class XContentTypeOptionsAttribute : HttpHeaderAttribute
    {
        protected override void SetHeaders(System.Web.HttpResponseBase response) => response.AppendHeader("X-Content-Type-Options", "nosniff");
    }

    public class XDownloadOptionsAttribute : HttpHeaderAttribute
    {
        protected override void SetHeaders(System.Web.HttpResponseBase response) => response.AppendHeader("X-Download-Options", "noopen");
    }

    public enum XFrameOptionsPolicy
    {
        Disabled,
        Deny,
        SameOrigin
    }

    public class XFrameOptionsAttribute : HttpHeaderAttribute
    {
        public XFrameOptionsPolicy Policy { get; set; } = XFrameOptionsPolicy.Deny;

        protected override void SetHeaders(System.Web.HttpResponseBase response)
        {
            if (Policy != XFrameOptionsPolicy.Disabled)
            {
                response.AppendHeader("X-Frame-Options", Policy == XFrameOptionsPolicy.Deny ? "DENY" : "SAMEORIGIN");
            }
        }
    }

    public class XXssProtectionAttribute : HttpHeaderAttribute
    {
        protected override void SetHeaders(System.Web.HttpResponseBase response) => response.AppendHeader("X-XSS-Protection", "1; mode=block");
    }
}
