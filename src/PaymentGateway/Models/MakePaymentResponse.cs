/*
 * Payment request record returned by DbCalls.GetPaymentRequest. It adds the amount, card number,
 * checkbox flags, user and dealer ids, status codes and request time to the inherited customer
 * fields and response status. When no row matches, only ResponseStatus Inactive and ErrorMessage
 * are filled.
 */
using Shared.Models.Enum;
using System;
using System.ComponentModel.DataAnnotations;

namespace PaymentGateway.Models
{
    public class MakePaymentResponse : CustomerInfo
    {
        public decimal Amount { get; set; }
        public string CardNumberToUse { get; set; }
        public bool AgreeCheckBox { get; set; }
        public bool ConfirmCheckBox { get; set; }
        public Guid RequestId { get; set; }
        public Guid UserId { get; set; }
        public Guid Dealer { get; set; }
        public string Check1 { get; set; }
        public string Check2 { get; set; }
        public string DummyData { get; set; }
        public int PaymentStatus { get; set; }
        public int PayVia { get; set; }
        public DateTime RequestOn { get; set; }
    }
}
