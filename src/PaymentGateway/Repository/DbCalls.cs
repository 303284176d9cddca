/*
 * Data access for the payment gateway: each method packs its inputs into Dapper DynamicParameters,
 * runs one stored procedure through the inherited ExecuteWithSingleOuput, and returns the single
 * mapped row. The methods share no state beyond the base repository, which receives the name
 * "MsSql". A missing row is handled in three ways: GetApiDetails returns it as is, the merchant
 * lookups substitute an error-bearing object still marked Active, and the transaction and response
 * lookups return one marked Inactive. The two Async methods run the same procedure with the same
 * parameters as their counterparts.
 */
using Dapper;
using PaymentGateway.Models;
using PaymentGateway.Models.Merchant;
using Shared.DbCalls;
using Shared.Helpers;
using Shared.Models.CcAvenue;
using Shared.Models.Enum;
using System;
using System.Data;
using System.Web;

namespace PaymentGateway.Repository
{
    public class DbCalls : BaseRepository, IDbCalls
    {
        public DbCalls() : base("MsSql")
        {
        }


        /// <summary>
        /// Looks up API details by site hostname; a null from the procedure reaches the caller
        /// unchanged.
        /// </summary>
        public ApiDetails GetApiDetails(string hostname)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@Site", hostname);
            ApiDetails result = ExecuteWithSingleOuput<ApiDetails>("GetCcAvenueApiDetailsBySite", param);
            return result;

        }
        /// <summary>
        /// Sets the link on record Id. The ApiDetails type only serves the generic call, and its
        /// result is discarded.
        /// </summary>
        public void UpdatePaymentURL(Guid Id, string Url)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@Id", Id, DbType.Guid);
            param.Add("@link", Url, DbType.String);
            ExecuteWithSingleOuput<ApiDetails>("UpdatePaymentURL", param);
        }
        /// <summary>
        /// Sends the pay-now contact, request and amount fields to one procedure and gets back the
        /// merchant profile.
        /// </summary>
        public MerchantDetails GetUserProfileDetialsViaPayNow(PayNowRequestDetails req)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MobNo", req.MobileNo);
            param.Add("@EmailAddress", req.EmailAddress);
            param.Add("@FirstName", req.FirstName);
            param.Add("@LastName", req.LastName);
            param.Add("@Location", req.Location);
            param.Add("@RequestedOn", req.RequestedOn);
            param.Add("@IpAddress", req.IpAddress);
            param.Add("@PaymentUrl", req.PaymentUrl);
            param.Add("@TranxReqId", req.TranxReqId);
            param.Add("@Amount", req.Amount);
            param.Add("@status", req.Status);
            param.Add("@profileId", req.ProfileId);
            var result = ExecuteWithSingleOuput<MerchantDetails>("GetUserProfileDetialsViaPayNow", param);
            // With no row, a new MerchantDetails carries only the error message, and the next line
            // still marks it Active, so callers tell a miss by ErrorMessage, not by
            // ResponseStatus.
            if (result == null)
            {
                result = new MerchantDetails()
                {
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;
        }
        public MerchantDetails GetMerchantExistAsync(string agentCode, string hostName)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@AgentCode", agentCode);
            param.Add("@WebsiteFor", hostName);
            // Matches the agent code against the hostname, which is sent as @WebsiteFor.
            MerchantDetails result = ExecuteWithSingleOuput<MerchantDetails>("GetPayByMerchantCode", param);
            // Same fallback as the pay-now lookup: Active status with an error message.
            if (result == null)
            {
                result = new MerchantDetails()
                {
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;

        }
        public MakePaymentResponse GetPaymentRequest(MakePaymentRequest request)
        {
            DynamicParameters param = new DynamicParameters();
            // The transaction request id goes in as @Id and the profile id as @ProfileId.
            param.Add("@Id", request.TransactionRequestId);
            param.Add("@ProfileId", request.UserProfileId);

            var result = ExecuteWithSingleOuput<MakePaymentResponse>("GetTransactionByIdAndUserId", param);
            // With no row, a fresh response is marked Inactive and carries the error message; a
            // found row is marked Active before it is returned.
            if (result == null)
            {
                return new MakePaymentResponse()
                {
                    ResponseStatus = Status.Inactive,
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;

        }
        /// <summary>
        /// Runs the same procedure with the same parameters and fallbacks as GetPaymentRequest, and
        /// returns the result directly rather than as a Task.
        /// </summary>
        public MakePaymentResponse GetPaymentRequestAsync(MakePaymentRequest request)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@Id", request.TransactionRequestId);
            param.Add("@ProfileId", request.UserProfileId);
            var result = ExecuteWithSingleOuput<MakePaymentResponse>("GetTransactionByIdAndUserId", param);
            if (result == null)
            {
                return new MakePaymentResponse()
                {
                    ResponseStatus = Status.Inactive,
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;

        }
        /// <summary>
        /// Writes one decrypted gateway reply and returns the stored status row; string fields go
        /// through as they are.
        /// </summary>
        public PGStatusResponse InsertCcAvenueResponse(DecryptedPaymentGatewayResponse request)
        {

            DynamicParameters param = new DynamicParameters();
            param.Add("@order_id", request.order_id);
            param.Add("@tracking_id", request.tracking_id);
            param.Add("@bank_ref_no", request.bank_ref_no);
            param.Add("@order_status", request.order_status);
            param.Add("@failure_message", request.failure_message);
            param.Add("@payment_mode", request.payment_mode);
            param.Add("@card_name", request.card_name);
            param.Add("@status_code", request.status_code);
            param.Add("@status_message", request.status_message);
            param.Add("@currency", request.currency);
            param.Add("@billing_name", request.billing_name);
            param.Add("@merchant_param4", request.merchant_param4);
            param.Add("@offer_type", request.offer_type);
            param.Add("@offer_code", request.offer_code);
            param.Add("@vault", request.vault);
            param.Add("@eci_value", request.eci_value);
            param.Add("@retry", request.retry);
            param.Add("@response_code", request.response_code);
            param.Add("@trans_date", request.trans_date);
            param.Add("@bin_country", request.bin_country);
            param.Add("@Id", Guid.Empty);
            // Each Guid parameter below is added only when its text parses. A merchant_param1 of
            // null, empty or "abc" leaves @merchant_param1 out of the call entirely rather than
            // sending null, so the call only works if the procedure gives that parameter a
            // default.
            if (Guid.TryParse(request.merchant_param1, out Guid guid))
            {
                param.Add("@merchant_param1", guid);
            }
            if (Guid.TryParse(request.merchant_param2, out Guid param2))
            {
                param.Add("@merchant_param2", param2);
            }
            if (Guid.TryParse(request.merchant_param3, out var param3))
            {
                param.Add("@merchant_param3", param3);
            }
            if (Guid.TryParse(request.merchant_param5, out var param5))
            {
                param.Add("@merchant_param5", param5);
            }
            if (Guid.TryParse(request.orderNo, out var orderNo))
            {
                param.Add("@orderNo", orderNo);
            }

            param.Add("@amount", request.amount);
            // mer_amount is text but is typed DbType.Decimal, so it is converted when the command
            // runs: "12.50" becomes 12.50, while non-numeric text makes the call fail.
            param.Add("@mer_amount", request.mer_amount, DbType.Decimal);
            param.Add("@discount_value", request.discount_value);
            param.Add("@OrderIdInResponse", request.OrderIdInResponse);
            param.Add("@IsApprovedByValidated", request.IsApprovedByValidated);
            param.Add("@ValidationErrorCount", request.ValidationErrorCount);

            var result = ExecuteWithSingleOuput<PGStatusResponse>("InsertCCAvenueReponse", param);
            // With no row, the result is marked Inactive with the error message; a found row is
            // marked Active.
            if (result == null)
            {
                return new PGStatusResponse()
                {
                    ResponseStatus = Status.Inactive,
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;
        }
        public PGStatusResponse GetCcAvenueResponse(MakePaymentRequest request)
        {

            DynamicParameters param = new DynamicParameters();
            param.Add("@UserId", request.UserProfileId);
            param.Add("@TransactionId", request.TransactionRequestId);

            var result = ExecuteWithSingleOuput<PGStatusResponse>("GetCcAvenueResponse", param);
            if (result == null)
            {
                return new PGStatusResponse()
                {
                    ResponseStatus = Status.Inactive,
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;
        }
        /// <summary>
        /// Runs exactly what GetCcAvenueResponse runs and returns the same result directly, not as
        /// a Task.
        /// </summary>
        public PGStatusResponse GetCcAvenueResponseAsync(MakePaymentRequest request)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@UserId", request.UserProfileId);
            param.Add("@TransactionId", request.TransactionRequestId);
            var result = ExecuteWithSingleOuput<PGStatusResponse>("GetCcAvenueResponse", param);
            if (result == null)
            {
                return new PGStatusResponse()
                {
                    ResponseStatus = Status.Inactive,
                    ErrorMessage = "No Matching Transction Request Raised for User"
                };
            }
            result.ResponseStatus = Status.Active;
            return result;
        }
    }
}
