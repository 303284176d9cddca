/*
 * Builds the encrypted form that starts a payment with the gateway and decodes the encrypted reply
 * it sends back. BuildBody looks up the host's API details and returns the access code plus a
 * payload from BuildEncryptRequest, which joins the order fields and two request headers into
 * key=value pairs and encrypts them with the host's working key. DecryptData reverses this with
 * the same host's key, parses the pairs, sanitizes them and maps them onto
 * DecryptedPaymentGatewayResponse. One CCACrypto instance is held per helper and used in both
 * directions.
 */
using Microsoft.Security.Application;
using Newtonsoft.Json;
using PaymentGateway.Models;
using PaymentGateway.Repository;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace PaymentGateway.Helper
{
    public class CcAvenueHelper : ICcAvenueHelper
    {
        private readonly IDbCalls _DbCalls;
        private readonly Shared.Helper.IEmailHelper _emailHelper;
        private CCA.Util.CCACrypto ccaCrypto = new CCA.Util.CCACrypto();
        private readonly string currency = "INR";
        public CcAvenueHelper(IDbCalls dbCalls, Shared.Helper.Logger logger, Shared.Helper.IEmailHelper emailHelper)
        {
            _DbCalls = dbCalls;
            _emailHelper = emailHelper;
        }

        public string Url()
        {
            return Shared.Helper.Environments.ccAvenueUrl;
        }

        public Dictionary<string, object> BuildBody(MakePaymentResponse request, string hostName)
        {

            var apiDetails = _DbCalls.GetApiDetails(hostName);
            // Missing details throw before the try, so this case is not emailed; only the caught
            // failures below are.
            if (apiDetails == null) { throw new Exception("Api Details are null 1 HostName " + hostName); }
            var dictionary = new Dictionary<string, object>();
            try
            {
                dictionary.Add("access_code", apiDetails.AccessCode);
                dictionary.Add("encRequest", BuildEncryptRequest(request, apiDetails));
            }
            catch (Exception ex)
            {
                _emailHelper.RunAsync(ex.GetExceptionMessages(), "CcAvenueHelper->BuildBody", Shared.Models.Enum.EmailType.EXCEPTION);
                Shared.Helper.Logger.Error("CcAvenueHelper->BuildBody", ex);
                // Rethrows after reporting, so no partial dictionary is returned.
                throw;
            }
            return dictionary;

        }

        private string BuildEncryptRequest(MakePaymentResponse request, Shared.Models.CcAvenue.ApiDetails apiDetails)
        {
            var merchantData = new Dictionary<string, string>();
            merchantData.Add("merchant_id", apiDetails.MerchantId);
            merchantData.Add("redirect_url", apiDetails.SuccessRedirectUrl);
            merchantData.Add("cancel_url", apiDetails.ErrorRedirectUrl);
            merchantData.Add("currency", currency);
            merchantData.Add("order_id", request.RequestId.ToString());
            merchantData.Add("amount", request.Amount.ToString());
            merchantData.Add("merchant_param1", request.UserId.ToString());
            // Header values can be null; the concatenation below then yields an empty value such
            // as merchant_param2=&.
            merchantData.Add("merchant_param2", ReadRequestHeader("trackerId"));
            merchantData.Add("merchant_param3", request.RequestId.ToString());
            merchantData.Add("merchant_param4", ReadRequestHeader("UserIp"));
            merchantData.Add("merchant_param5", request.Dealer.ToString());


            string merchantJson = "";
            foreach (KeyValuePair<string, string> data in merchantData)
            {
                // Each pair ends with '&', e.g. merchant_id=M1&currency=INR& for two pairs, so the
                // string always ends with '&'.
                merchantJson += data.Key + "=" + data.Value + "&";
            }
            return ccaCrypto.Encrypt(merchantJson, apiDetails.WorkingKey); // it will encrypt the data into standard
        }

        /// <summary>
        /// Logs a missing header but still returns the null or empty value instead of failing.
        /// </summary>
        private string ReadRequestHeader(string key)
        {
            string headerValue = HttpContext.Current?.Request?.Headers?[key]?.ToString();
            if (string.IsNullOrEmpty(headerValue))
            {
                Shared.Helper.Logger.Error($"Key {key} has no value in CcAvenueHelper for building BuildEncryptRequest");
            }
            return headerValue;
        }

        public PaymentGatewayResponse DecryptData(System.Web.Mvc.FormCollection formCollection, string val, string hostName)
        {
            // Counts failures across the two stages below; a non-zero count leaves ResponseStatus
            // unset and fills ErrorMessage instead.
            int exceptionCount = 0;
            PaymentGatewayResponse paymentGatewayResponse = new PaymentGatewayResponse();
            string encResponse = string.Empty;

            var apiDetails = _DbCalls.GetApiDetails(hostName);
            if (apiDetails == null) { throw new Exception("Api Details are null 2 HostName " + hostName); }

            try
            {
                encResponse = ccaCrypto.Decrypt(val, apiDetails.WorkingKey); // It will decrypt the crypted data form CC Avenue
            }
            catch (Exception exception)
            {
                // On failure encResponse keeps its initial value and parsing still runs, but the
                // count already marks the response as failed.
                exceptionCount++;
                Shared.Helper.Logger.Error("DecryptData->Decrypt " + val, exception);
            }

            try
            {
                NameValueCollection Params = HttpUtility.ParseQueryString(encResponse);

                // Keys and values both pass through the HTML sanitizer, so markup in the gateway's
                // fields is filtered before it reaches the response object.
                var dictionary = Params.Cast<string>().ToDictionary(k => Sanitizer.GetSafeHtmlFragment(k), v => Sanitizer.GetSafeHtmlFragment(Params[v]));  //do encoding for dictionary key and value both

                var paramsJson = JsonConvert.SerializeObject(dictionary);

                // Round-tripping through JSON maps the string pairs onto the typed object's
                // properties by name.
                paymentGatewayResponse.DecryptedData = JsonConvert.DeserializeObject<DecryptedPaymentGatewayResponse>(paramsJson);
                Shared.Helper.Logger.Info($"DecryptData->DecryptedData Object {paramsJson}");
            }
            catch (Exception exception1)
            {
                exceptionCount++;
                Shared.Helper.Logger.Error("DecryptData->DecryptedData Object " + encResponse, exception1);
            }

            if (exceptionCount == 0)
            {
                paymentGatewayResponse.ResponseStatus = Shared.Models.Enum.Status.Success;
            }
            else
            {
                Shared.Helper.Logger.Error($"Alert: DecryptData Exception Count is {exceptionCount}, possible for Hacking");
                paymentGatewayResponse.ErrorMessage = "Payment Response Not Matching";
            }

            return paymentGatewayResponse;
        }



    }
}
