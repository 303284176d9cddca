/*
 * Stored gateway outcome returned by DbCalls.InsertCcAvenueResponse and GetCcAvenueResponse.
 * Param1, 2, 3 and 5 are Guids and Param4 is text, which lines up with how the insert parses
 * merchant_param1 to 5. On a missing row, only ResponseStatus Inactive and ErrorMessage are set.
 */
using Shared.Models.Enum;
using System;

namespace PaymentGateway.Models
{
    public class PGStatusResponse : ResponseStatus
    {
        public string Name { get; set; }
        public string Amount { get; set; }
        public string TranxId { get; set; }
        public string TrackingId { get; set; }
        public string BankRefId { get; set; }
        public string TranxDate { get; set; }
        public string ReqTranxDate { get; set; }
        public string FailureMessage { get; set; }
        public string PaymentMode { get; set; }
        public string CardName { get; set; }
        public Guid Param1 { get; set; }
        public Guid Param2 { get; set; }
        public Guid Param3 { get; set; }
        public string Param4 { get; set; }
        public Guid Param5 { get; set; }
        public bool IsApprovedByValidated { get; set; }
        public int TransactionStatus { get; set; }
        public string ShortUrl { get; set; }
    }
}
