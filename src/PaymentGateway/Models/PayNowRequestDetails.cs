/*
 * Pay-now request data that DbCalls.GetUserProfileDetialsViaPayNow sends as stored procedure
 * parameters. RequestedOn is passed as the string it holds, and TranxReqId and ProfileId identify
 * the request and the profile.
 */
using System;
using System.Web;

namespace PaymentGateway.Models
{
    public class PayNowRequestDetails
    {
        public string MobileNo { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Location { get; set; }
        public string RequestedOn { get; set; }
        public string IpAddress { get; set; }
        public string PaymentUrl { get; set; }
        public Guid TranxReqId { get; set; }
        public Guid ProfileId { get; set; }
        public decimal Amount { get; set; }
        public int Status { get; set; }
        public decimal Percentage { get; set; }
    }
}
