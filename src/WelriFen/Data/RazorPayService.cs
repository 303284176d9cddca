/*
 * Defines the JSON shapes for the Razorpay pay, status and cancel calls made by RazorpayService.
 * Json.NET serializes and parses them, using the property names as the JSON keys.
 */
namespace WelriFen.Data
{
    public class RazorPayStatusRequest
    {
        public string username { get; set; }
        public string appKey { get; set; }
        /// <summary>
        /// Filled from ArgumentData.razorP2PRequestId, which the pay call saved from p2pRequestId.
        /// </summary>
        public string origP2pRequestId { get; set; }
    }

    public class RazorPayRequest
    {
        public string username { get; set; }
        public string appKey { get; set; }
        /// <summary>
        /// Kept as a string and copied unchanged from the UPI detail, whereas the Paytm body
        /// converts the amount to an integer count of hundredths.
        /// </summary>
        public string amount { get; set; }
        public string customerMobileNumber { get; set; }
        public string externalRefNumber { get; set; }
        /// <summary>
        /// Created up front so callers can set pushTo.deviceId without a null check.
        /// </summary>
        public PushTo pushTo { get; set; } = new PushTo();
        public string mode { get; set; }
    }

    public class PushTo
    {
        public string deviceId { get; set; }
    }

    public class RazorPayResponse
    {
        public bool success { get; set; }
        public string messageCode { get; set; }
        public string message { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public string realCode { get; set; }
        public string apiMessageTitle { get; set; }
        public string apiMessage { get; set; }
        public string apiMessageText { get; set; }
        public string apiWarning { get; set; }

        /// <summary>
        /// Saved to ArgumentData.razorP2PRequestId after the pay call, for the later status and
        /// cancel requests.
        /// </summary>
        public string p2pRequestId { get; set; }
        public string origP2pRequestId { get; set; }
    }

    public class RazorPayStatusResponse
    {
        public bool success { get; set; }
        public string messageCode { get; set; }
        public string message { get; set; }
        public string username { get; set; }
        public string amount { get; set; }
        public string amountOriginal { get; set; }
        /// <summary>
        /// RazorPayStatusApi decides the outcome from realCode and status; success is not consulted
        /// there.
        /// </summary>
        public string realCode { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public string sessionKey { get; set; }
        public string customerName { get; set; }
        public string settlementStatus { get; set; }
        public string status { get; set; }
    }

    public class RazorPayCancelRequest
    {
        public string username { get; set; }
        public string appKey { get; set; }
        public string origP2pRequestId { get; set; }
        public PushTo pushTo { get; set; } = new PushTo();
    }
}
