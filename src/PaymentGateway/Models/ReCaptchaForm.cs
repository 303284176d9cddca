/*
 * Carries a single message string and nothing else.
 */
using Shared.Models;
using System.Web;

namespace PaymentGateway.Models
{
    public class ReCaptchaForm
    {
        public string Message { get; set; }
    }
}
