/*
 * Holds process-wide static state: database connection settings and the current payment's
 * identifiers and outcome. The payment services read merchantTransactionId, srlno and
 * razorP2PRequestId from here and write APIStatus and APIStatusMessage back, so every caller
 * shares one set of values.
 */
namespace WelriFen.Data
{
    public class ArgumentData
    {
        public static string serverName { get; set; }
        public static string dbaseName { get; set; }
        public static string serverUserID { get; set; }
        public static string serverPwd { get; set; }
        public static string gateway { get; set; }
        public static string transactionDateTime { get; set; }
        public static string merchantTransactionId { get; set; }
        public static string srlno { get; set; }
        public static string APIStatusMessage { get; set; }
        public static string APIStatus { get; set; }
        public static string razorP2PRequestId { get; set; }
    }
}
