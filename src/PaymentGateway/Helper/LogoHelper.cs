/*
 * Returns the logo URL for a hostname: one exact, case-sensitive hostname gets its own logo, and
 * every other value, null included, gets the shared default.
 */
using System.Web;

namespace PaymentGateway.Helper
{
    public class LogoHelper
    {
        public static string LogoUrl(string hostname)
        {
            if (hostname == "portal.school.example")
            {
                return "https://cdn.payments.example/assets/media/logos/portal.school.example/logo.png";
            }
            else
            {
                return "https://cdn.payments.example/assets/media/logos/pg/logo.png";
            }
        }
    }
}
