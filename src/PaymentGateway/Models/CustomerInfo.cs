/*
 * Customer name and contact fields layered on the shared response status.
 */
using Shared.Models.Enum;
using System.Linq;
using System.Web;

namespace PaymentGateway.Models
{
    public class CustomerInfo : ResponseStatus
    {
        /// <summary>
        /// string.Join treats a null part as empty, so a FirstName of "Ann" with a null LastName
        /// gives "Ann " with a trailing space.
        /// </summary>
        public string FullName { get { return string.Join(" ", FirstName, LastName); } }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public string CustomerNote { get; set; }
    }
}
