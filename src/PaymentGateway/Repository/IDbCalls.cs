/*
 * Data access used by both controllers: payment requests are read by profile and transaction ids,
 * and gateway replies are inserted and read back. Merchants are looked up by agent code and host,
 * and short links are saved against a transaction id.
 */
using PaymentGateway.Models;
using Shared.Models.CcAvenue;
using System;

namespace PaymentGateway.Repository
{
    public interface IDbCalls
    {
        MakePaymentResponse GetPaymentRequest(MakePaymentRequest request);
        PGStatusResponse InsertCcAvenueResponse(DecryptedPaymentGatewayResponse request);
        PGStatusResponse GetCcAvenueResponse(MakePaymentRequest request);
        Models.Merchant.MerchantDetails GetUserProfileDetialsViaPayNow(PayNowRequestDetails req);
        Models.Merchant.MerchantDetails GetMerchantExistAsync(string agentCode, string hostName);
        ApiDetails GetApiDetails(string hostname);
        PGStatusResponse GetCcAvenueResponseAsync(MakePaymentRequest request);
        MakePaymentResponse GetPaymentRequestAsync(MakePaymentRequest request);
        void UpdatePaymentURL(Guid Id, string Url);
    }
}
