/*
 * Declares two empty classes, one for customer mail and one for merchant mail.
 */
using System.Web;

namespace PaymentGateway.Models
{
    public class ToCustomerMail
    {

    }
    public class ToMerchantMail
    {

    }
}
