/*
 * Plain strings for one CcAvenue merchant's credentials and redirect addresses; nothing here
 * validates them.
 */
namespace Shared.Models.CcAvenue
{
    public class ApiDetails
    {
        public string AccessCode { get; set; }
        public string MerchantId { get; set; }
        public string WorkingKey { get; set; }
        public string SuccessRedirectUrl { get; set; }
        public string ErrorRedirectUrl { get; set; }
    }
}
