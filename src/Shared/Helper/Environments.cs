/*
 * Reads appSettings anew on each property access, falling back to a default only when the key is
 * absent. It also holds two process-wide static values and reads two request headers, which give
 * null outside a request or when the header is missing.
 */
using System;
using System.Configuration;
using System.Web;

namespace Shared.Helper
{
    /// <summary>
    /// The site's settings, read from Web.config appSettings, and the request headers that Application_BeginRequest adds.
    /// </summary>
    public static class Environments
    {
        /// <summary>
        /// Plain static values shared by all requests; nothing here sets them.
        /// </summary>
        public static bool IsLive { get; set; }
        public static int MaxAllowedFakeHits { get; set; }

        public static string ReadAppSettings(string key, string fallback)
        {
            // Only a missing key uses the fallback; a key present with an empty value returns "".
            return ConfigurationManager.AppSettings[key] ?? fallback;
        }

        public static string GetUserTrackerId => HttpContext.Current?.Request?.Headers?["trackerId"];
        public static string GetUserIpAddress => HttpContext.Current?.Request?.Headers?["UserIp"];
        /// <summary>
        /// A missing or malformed DealerId gives Guid.Empty rather than an error.
        /// </summary>
        public static Guid GetDealerId => Guid.TryParse(ReadAppSettings("DealerId", ""), out Guid dealer) ? dealer : Guid.Empty;
        public static string ccAvenueUrl => ReadAppSettings("ccAvenueUrl", "");
        public static string WhatsAppURLKey => ReadAppSettings("WhatsAppURLKey", "");
        public static string RecapthaSecretKey => ReadAppSettings("RecapthaSecretKey", "");
        public static string EmailTemplateUrl => ReadAppSettings("EmailTemplateUrl", "https://cdn.misavan.online");
    }
}
