/*
 * Holds the fields of a decrypted gateway reply, plus the computed OrderStatus and the
 * OrderIdInResponse, IsApprovedByValidated and ValidationErrorCount values.
 * DbCalls.InsertCcAvenueResponse copies these fields into stored procedure parameters, parsing
 * merchant_param1, 2, 3, 5 and orderNo as Guids.
 */
using Newtonsoft.Json;
using System.Web;

namespace PaymentGateway.Models
{
    public class DecryptedPaymentGatewayResponse
    {
        public string order_id { get; set; }
        public string tracking_id { get; set; }
        public string bank_ref_no { get; set; }
        public string order_status { get; set; }
        /// <summary>
        /// This is an exact, case-sensitive match: "Success" gives true, while "success", null or
        /// empty give false.
        /// </summary>
        public bool OrderStatus { get { return !string.IsNullOrEmpty(order_status) && order_status == "Success"; } }
        public string failure_message { get; set; }
        public string payment_mode { get; set; }
        public string card_name { get; set; }
        public string status_code { get; set; }
        public string status_message { get; set; }
        public string currency { get; set; }
        public decimal amount { get; set; }
        public decimal discount_value { get; set; }
        public string billing_name { get; set; }
        /// <summary>
        /// Of the merchant_param fields, only merchant_param4 is sent to the database as raw text;
        /// the others pass through Guid.TryParse first.
        /// </summary>
        public string merchant_param1 { get; set; }
        public string merchant_param2 { get; set; }
        public string merchant_param3 { get; set; }
        public string merchant_param4 { get; set; }
        public string merchant_param5 { get; set; }
        /// <summary>
        /// Unlike amount, this is a string, but DbCalls sends it as DbType.Decimal, so it has to
        /// hold decimal text.
        /// </summary>
        public string mer_amount { get; set; }
        public string response_code { get; set; }
        public string offer_type { get; set; }
        public string offer_code { get; set; }
        public string vault { get; set; }
        public string eci_value { get; set; }
        public string retry { get; set; }
        public string bin_country { get; set; }
        public string trans_date { get; set; }
        public string orderNo { get; set; }
        public string OrderIdInResponse { get; set; }
        public bool IsApprovedByValidated { get; set; }
        public int ValidationErrorCount { get; set; }
    }
}
