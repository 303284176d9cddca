/*
 * Carries an encrypted request string together with its access code.
 */
using Shared.Models.Enum;
using System.Web;

namespace PaymentGateway.Models
{
    public class InitiatePaymentRequest
    {
        public string EncRequest { get; set; }
        public string AccessCode { get; set; }
    }
}
