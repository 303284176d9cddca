// Stand-in for Fluentx.Mvc's RedirectAndPost (not served on NuGet): a page whose form posts the fields to the url by itself.
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Fluentx.Mvc
{
    public static class ControllerExtensions
    {
        public static ActionResult RedirectAndPost(this Controller controller, string url, Dictionary<string, object> data)
        {
            var html = new StringBuilder("<!DOCTYPE html><html><body onload=\"document.forms[0].submit()\">");
            html.Append("<form method=\"post\" action=\"").Append(HttpUtility.HtmlAttributeEncode(url)).Append("\">");
            foreach (var field in data)
            {
                html.Append("<input type=\"hidden\" name=\"").Append(HttpUtility.HtmlAttributeEncode(field.Key))
                    .Append("\" value=\"").Append(HttpUtility.HtmlAttributeEncode(field.Value?.ToString())).Append("\" />");
            }
            html.Append("<noscript><input type=\"submit\" value=\"Continue\" /></noscript></form></body></html>");
            return new ContentResult { Content = html.ToString(), ContentType = "text/html" };
        }
    }
}
