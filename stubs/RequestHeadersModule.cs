// Stand-in for IIS's integrated pipeline, which lets a site add and remove request headers: Mono's System.Web refuses
// Request.Headers.Add/Remove elsewhere. Registered under system.web/httpModules, its BeginRequest runs before Global.asax's.
using System.Collections.Specialized;
using System.Reflection;
using System.Web;

namespace Stubs
{
    public class RequestHeadersModule : IHttpModule
    {
        private static readonly PropertyInfo readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) =>
            {
                var headers = ((HttpApplication)sender).Request.Headers;
                if (headers.Count >= 0)
                {
                    readOnly.SetValue(headers, false);
                }
            };
        }

        public void Dispose()
        {
        }
    }
}
