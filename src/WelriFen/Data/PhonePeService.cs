/*
 * Shapes the PhonePe collect call: the request fields, a wrapper carrying the request as one
 * string, and the response with its data block.
 */
namespace WelriFen.Data
{
    public class PhonePeCollectRequest
    {
        public string merchantId { get; set; }
        public string transactionId { get; set; }
        public string merchantOrderId { get; set; }
        public int amount { get; set; }
        public int expiresIn { get; set; }
        public string instrumentType { get; set; }
        public string instrumentReference { get; set; }
        public string storeId { get; set; }
        public string terminalId { get; set; }
    }

    public class PhonePeCollectRequestBody
    {
        public string request { get; set; }
    }

    public class PhonePeCollectResponseBody
    {
        public bool success { get; set; }

        /// <summary>
        /// code and message start at failure values, so an instance whose JSON lacks them still
        /// reads as a failed payment.
        /// </summary>
        public string code { get; set; } = "PAYMENT_FAILED";

        public string message { get; set; } = "Failed";

        public PhonePeResponseData data { get; set; }
    }

    public class PhonePeResponseData
    {
        public string transactionId { get; set; }

        public int amount { get; set; }

        public string merchantId { get; set; }

        public string providerReferenceId { get; set; }
    }
}
