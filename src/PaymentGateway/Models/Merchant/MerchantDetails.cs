/*
 * Merchant profile built on the payment response fields, adding company, GST, address, contact and
 * image data plus the mapped gateway. DbCalls fills it from the pay-now and merchant-code lookups.
 */
using Shared.Models.Enum;
using System;
using System.Web;

namespace PaymentGateway.Models.Merchant
{
    public class MerchantDetails : MakePaymentResponse
    {
        /// <summary>
        /// Alias for the inherited UserId, so setting either one changes both.
        /// </summary>
        public Guid AgentId { get { return UserId; } set { UserId = value; } }
        public string CompanyName { get; set; }
        public string GST { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string zipCode { get; set; }
        public string AgentCode { get; set; }
        public string MerchantContactNumber { get; set; }
        public string ImageFile { get; set; }
        public string MerchantEmailAddress { get; set; }
        public SoldBy MappedPaymentGateway { get; set; }
    }
}
