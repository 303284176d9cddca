/*
 * Keys that DbCalls uses to look up a user's transaction request.
 */
using System;
using System.Web;

namespace PaymentGateway.Models
{
    public class MakePaymentRequest
    {
        public Guid UserProfileId { get; set; }
        public Guid TransactionRequestId { get; set; }

    }
}
