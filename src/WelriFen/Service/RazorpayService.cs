/*
 * Drives a Razorpay device payment through three JSON POSTs to tpSetting.Token plus "pay",
 * "status" or "cancel", each carrying tpSetting.UserId and tpSetting.AuthToken as credentials. The
 * pay call stores the returned p2pRequestId in ArgumentData.razorP2PRequestId, and the status and
 * cancel calls send it back, so pay must run first. Pay and status write their outcome into
 * ArgumentData for the caller.
 */
using Newtonsoft.Json;
using WelriFen.Data;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WelriFen.Service
{
    public class RazorpayService
    {
        /// <summary>
        /// Blocks on the async POST through Result and returns the response's success flag. The
        /// HTTP status goes only into APIStatus, and any exception is logged and returns false.
        /// </summary>
        public bool RazorPaySendPaymentRequest(UPIDetail upi_detail, TpSetting tpSetting)
        {
            RazorPayRequest request = new RazorPayRequest();
            // The suffix is appended directly, so tpSetting.Token must already end with whatever
            // separator the address needs.
            string txnURL = tpSetting.Token + "pay";

            Task<HttpResponseMessage> getToken = null;

            try
            {

                request.username = tpSetting.UserId;
                request.appKey = tpSetting.AuthToken;
                request.amount = upi_detail.TransactionAmount;
                request.customerMobileNumber = upi_detail.Mobile;
                // Sends merchantTransactionId alone, without srlno, unlike the Paytm transaction
                // id.
                request.externalRefNumber = ArgumentData.merchantTransactionId;
                request.pushTo.deviceId = upi_detail.TID;
                // An empty PayMethod becomes "ALL"; a null one is not equal to "" and is sent as
                // null.
                request.mode = upi_detail.PayMethod == "" ? "ALL" : upi_detail.PayMethod;

                string Req = JsonConvert.SerializeObject(request);

                var client = new HttpClient();
                var content = new StringContent(Req, Encoding.UTF8, "application/json");
                // Adds a header literally named ContentType; the real Content-Type header comes
                // from the StringContent constructor.
                content.Headers.Add("ContentType", "application/json");

                // A failure surfaces from Result as AggregateException and falls into the catch.
                getToken = client.PostAsync(txnURL, content);

                var statuscode = getToken.Result.StatusCode;
                var Res = getToken.Result.Content.ReadAsStringAsync().Result;

                // The body is parsed even when the HTTP status is an error, and the result rests
                // on its success field.
                RazorPayResponse response = JsonConvert.DeserializeObject<RazorPayResponse>(Res);

                ArgumentData.razorP2PRequestId = response.p2pRequestId;
                ArgumentData.APIStatusMessage = Res;
                // Holds the status code name, such as OK, not the payment state.
                ArgumentData.APIStatus = statuscode.ToString();
                return response.success;

            }
            catch (Exception ex)
            {
                ArgumentData.APIStatusMessage = ex.Message;
                ArgumentData.APIStatus = "Failed";
                Helper.LogWrite(ex, "");
                return false;
            }
        }

        /// <summary>
        /// Returns true once the payment reaches a final state (success, cancelled or failed) and
        /// false while it is pending or when the call fails. APIStatus tells the outcomes apart, so
        /// a caller can poll until it gets true.
        /// </summary>
        public async Task<bool> RazorPayStatusApi(UPIDetail upi_detail, TpSetting tpSetting)
        {
            RazorPayStatusResponse status_response = new RazorPayStatusResponse();

            RazorPayStatusRequest request = new RazorPayStatusRequest();
            string txnURL = tpSetting.Token + "status";
            try
            {
                request.username = tpSetting.UserId;
                request.appKey = tpSetting.AuthToken;
                request.origP2pRequestId = ArgumentData.razorP2PRequestId;
                string Req = JsonConvert.SerializeObject(request);

                var client = new HttpClient();
                var content = new StringContent(Req, Encoding.UTF8, "application/json");
                content.Headers.Add("ContentType", "application/json");

                var response = await client.PostAsync(txnURL, content);
                var statuscode = response.StatusCode;
                string Res = await response.Content.ReadAsStringAsync();
                status_response = JsonConvert.DeserializeObject<RazorPayStatusResponse>(Res);
                // AUTHORIZED with any other realCode falls through to the checks below.
                if (status_response.status == "AUTHORIZED" && status_response.realCode == "P2P_DEVICE_TXN_DONE")
                {
                    ArgumentData.APIStatusMessage = "Payment Success";
                    ArgumentData.APIStatus = "Success";
                    return true;
                }
                else if (status_response.realCode == "P2P_DEVICE_CANCELED")
                {
                    ArgumentData.APIStatusMessage = "Payment Cancelled";
                    ArgumentData.APIStatus = "Payment Cancelled";
                    return true;
                }
                else if (status_response.realCode != "P2P_DEVICE_RECEIVED" && status_response.realCode != "P2P_DEVICE_SENT" && status_response.realCode != "P2P_STATUS_IN_QUEUE")
                {
                    // Any realCode outside the three in-progress codes counts as a final failure.
                    // A missing realCode passes all three tests, so it also counts and leaves
                    // APIStatusMessage null.
                    ArgumentData.APIStatusMessage = status_response.realCode;
                    ArgumentData.APIStatus = "Payment Failed";
                    return true;
                }
                else
                {
                    // In progress: ArgumentData is left as it was, so the earlier message stays.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception also returns false, like the pending case, so only APIStatus
                // "Failed" shows the difference.
                ArgumentData.APIStatusMessage = ex.Message;
                ArgumentData.APIStatus = "Failed";
                Helper.LogWrite(ex, "");
                return false;
            }

        }

        /// <summary>
        /// Asks the device to cancel the request saved in ArgumentData.razorP2PRequestId and
        /// returns the reply's success flag. Errors are logged and return false, and ArgumentData
        /// is left unchanged.
        /// </summary>
        public bool SendCancelRequest(UPIDetail upi_detail,TpSetting tpSetting)
        {
            RazorPayCancelRequest request = new RazorPayCancelRequest();
            // Created up front so an exception before parsing still yields false; a reply that
            // parses to null also yields false through ?..
            RazorPayResponse response = new RazorPayResponse();
            Task<HttpResponseMessage> getToken = null;

            try
            {
                string txnURL = tpSetting.Token + "cancel";
                request.username = tpSetting.UserId;
                request.appKey = tpSetting.AuthToken;
                request.origP2pRequestId = ArgumentData.razorP2PRequestId;
                request.pushTo.deviceId = upi_detail.TID;
                string Req = JsonConvert.SerializeObject(request);

                var client = new HttpClient();
                var content = new StringContent(Req, Encoding.UTF8, "application/json");
                content.Headers.Add("ContentType", "application/json");

                getToken = client.PostAsync(txnURL, content);
                // The HTTP status is not checked; the outcome rests only on the parsed body.
                var Res = getToken.Result.Content.ReadAsStringAsync().Result;
                response = JsonConvert.DeserializeObject<RazorPayResponse>(Res);
            }
            catch (Exception ex)
            {
                Helper.LogWrite(ex, "");
            }
            return response?.success ?? false;
        }
    }

}
