/*
 * Adds the decrypted gateway fields to the shared base response; DecryptedData starts out null.
 */
using Shared.Models;
using System.Web;

namespace PaymentGateway.Models
{
    public class PaymentGatewayResponse : BaseResponse
    {
        public PaymentGatewayResponse()
        {

        }
        public DecryptedPaymentGatewayResponse DecryptedData { get; set; }
    }
}
