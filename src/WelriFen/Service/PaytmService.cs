/*
 * Drives a Paytm EDC payment in two HTTPS steps. PaytmRequest sends a signed sale request, and
 * PaymentStatusAPI later queries it and writes the final details into the UPIDetails table. Both
 * build a flat dictionary body, sign it with Checksum.generateSignature keyed by tpSetting.Token,
 * wrap it in a head/body JSON envelope and read body.resultInfo.resultStatus from the reply. They
 * share state through ArgumentData: the transaction id is merchantTransactionId plus srlno, the
 * status call reuses transactionDateTime, and both leave the raw reply or the error text in
 * APIStatusMessage.
 */
using Newtonsoft.Json;
using Paytm;
using WelriFen.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace WelriFen.Service
{
    public class PaytmService
    {
        /// <summary>
        /// Used only to run the UPIDetails update after a final status reply.
        /// </summary>
        DataContext db = new DataContext();

        /// <summary>
        /// Returns true only when the gateway answers ACCEPTED_SUCCESS; the payment's final outcome
        /// comes later from PaymentStatusAPI. Any other status, HTTP error, parse failure or bad
        /// amount is logged and returns false.
        /// </summary>
        public bool PaytmRequest(UPIDetail upi_detail, TpSetting tpSetting)
        {
            string responseData = "";

            try
            {
                // One timestamp fills both the body and the head. PaymentStatusAPI sends
                // ArgumentData.transactionDateTime instead, which this method does not set, so the
                // caller has to store a matching value.
                string requestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                Dictionary<string, string> body = new Dictionary<string, string>();

                body.Add("paytmMid", tpSetting.StoreId);

                body.Add("paytmTid", upi_detail.TID);

                body.Add("transactionDateTime", requestTime);
                // The id is a plain concatenation: "A100" and "2" give "A1002". The status query
                // builds it the same way, while the database update keys on the two parts
                // separately.
                body.Add("merchantTransactionId", ArgumentData.merchantTransactionId + ArgumentData.srlno);
                body.Add("merchantReferenceNo", upi_detail.MerchantReferenceNo);
                // Parsed with the invariant culture and scaled by 100, so "12.34" gives 1234.
                // Convert.ToInt32 rounds half to even, so "12.345" also gives 1234. A non-numeric
                // or out-of-range value throws into the catch and returns false.
                body.Add("transactionAmount", Convert.ToInt32(Convert.ToDecimal(upi_detail.TransactionAmount, CultureInfo.InvariantCulture) * 100).ToString());

                // The checksum covers the dictionary before any JSON is produced, so the body sent
                // must carry the same keys and values.
                string signature = Checksum.generateSignature(body, tpSetting.Token);

                var jsonstr = new JavaScriptSerializer().Serialize(body);
                // Strips every backslash and turns a quoted value that opens with { and closes
                // with } into a raw nested object.
                jsonstr = jsonstr.Replace(@"\", "").Replace(@":""{", @":{").Replace("}\",", "},");

                // The head carries version 3.1, channelId EDC, the timestamp and the checksum; the
                // body is inserted as raw JSON text.
                var jsonreq = "{\"head\":{\"version\":\"3.1\",\"requestTimeStamp\":\"" + requestTime + "\",\"channelId\":\"EDC\",\"checksum\":\"" + signature + "\"},\"body\":" + jsonstr + "}";

                // Build the request data  
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // The endpoint URL is read from tpSetting.AuthToken.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(tpSetting.AuthToken);
                request.ContentType = "application/json";
                request.MediaType = "application/json";
                request.Accept = "application/json";
                request.Method = "POST";

                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonreq);
                }

                // GetResponse throws WebException for an error HTTP status, which lands in the
                // catch below.
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
                {
                    responseData = streamReader.ReadToEnd();

                    ArgumentData.APIStatusMessage = responseData;

                    // If body.resultInfo is missing, resInfo is null and the next line throws, so
                    // the catch returns false.
                    var resInfo = Newtonsoft.Json.Linq.JObject.Parse(responseData).SelectToken("body.resultInfo");

                    if (resInfo.SelectToken("resultStatus").ToString() == "ACCEPTED_SUCCESS")
                    {
                        ArgumentData.APIStatus = resInfo.SelectToken("resultStatus").ToString();
                        return true;
                    }
                    else
                    {
                        ArgumentData.APIStatus = resInfo.SelectToken("resultStatus").ToString();

                        Helper.LogWrite(null, responseData);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, APIStatusMessage holds the error text and APIStatus keeps
                // whatever an earlier call left there.
                ArgumentData.APIStatusMessage = ex.Message;
                Helper.LogWrite(ex, responseData);
                return false;
            }
        }

        /// <summary>
        /// Posts to tpSetting.WebSync and returns true once the result is final (SUCCESS or FAIL),
        /// after saving the reply to UPIDetails. Any other status returns false, so the caller can
        /// ask again. Only WebException is caught, so a parse or SQL failure propagates to the
        /// caller.
        /// </summary>
        public bool PaymentStatusAPI(UPIDetail upi_detail, TpSetting tpSetting)
        {
            //querystatus 
            Dictionary<string, string> bodyqs = new Dictionary<string, string>();
            bodyqs.Add("paytmMid", tpSetting.StoreId);
            bodyqs.Add("paytmTid", upi_detail.TID);
            // Must equal the transactionDateTime sent in the original request; it is read from
            // ArgumentData, not from the clock.
            bodyqs.Add("transactionDateTime", ArgumentData.transactionDateTime);
            bodyqs.Add("merchantTransactionId", ArgumentData.merchantTransactionId + ArgumentData.srlno);
            var signatureqs = Checksum.generateSignature(bodyqs, tpSetting.Token);
            var jsonstr = new JavaScriptSerializer().Serialize(bodyqs);
            jsonstr = jsonstr.Replace(@"\", "").Replace(@":""{", @":{").Replace("}\",", "},");

            var jsonreq = "{\"head\":{\"version\":\"3.1\",\"requestTimeStamp\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"channelId\":\"EDC\",\"checksum\":\"" + signatureqs + "\"},\"body\":" + jsonstr + "}";

            // Build the request data             
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            try
            {
                HttpWebRequest requestqs = (HttpWebRequest)WebRequest.Create(tpSetting.WebSync);
                requestqs.ContentType = "application/json";
                requestqs.MediaType = "application/json";
                requestqs.Accept = "application/json";
                requestqs.Method = "POST";
                using (StreamWriter streamWriter = new StreamWriter(requestqs.GetRequestStream()))
                {
                    streamWriter.Write(jsonreq);
                }

                string responseqs = string.Empty;
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(requestqs.GetResponse().GetResponseStream()))
                {
                    responseqs = streamReader.ReadToEnd();
                    ArgumentData.APIStatusMessage = responseqs;
                    // The reply is parsed twice, once for the whole body and once for resultInfo.
                    // If resultInfo is missing, the next line throws NullReferenceException, which
                    // is not caught here.
                    var body = Newtonsoft.Json.Linq.JObject.Parse(responseqs).SelectToken("body");
                    var resInfo = Newtonsoft.Json.Linq.JObject.Parse(responseqs).SelectToken("body.resultInfo");

                    // True means settled, not paid: FAIL also updates the row and returns true,
                    // and APIStatus then tells the two apart.
                    if (resInfo.SelectToken("resultStatus").ToString() == "SUCCESS" || resInfo.SelectToken("resultStatus").ToString() == "FAIL")
                    {
                        // Parameterized update of the row identified by EDCOrdno and Srlno, the
                        // two parts that were joined into the transaction id.
                        string _qry = "Update UPIDetails set PaymentMode='PAYTM',TransactionDateTime=@TransactionDateTime,MerchantTransactionId=@MerchantTransactionId"
                            + ",MerchantReferenceNo=@MerchantReferenceNo, TransactionAmount=@TransactionAmount,AcquirementId=@AcquirementId"
                            + ",RetrievalReferenceNo=@RetrievalReferenceNo,AuthCode=@AuthCode"
                            + ", IssuerMaskCardNo=@IssuerMaskCardNo,IssuingBankName=@IssuingBankName"
                            + ",BankResponseCode=@BankResponseCode,BankResponseMessage=@BankResponseMessage"
                            + ", BankMid=@BankMid,BankTid=@BankTid,AcquiringBank=@AcquiringBank"
                            + ",MerchantExtendedInfo=@MerchantExtendedInfo,ExtendedInfo=@ExtendedInfo"
                            + ", Aid=@Aid,PayMethod=@PayMethod,CardType=@CardType"
                            + ",CardScheme=@CardScheme,TID=@TID,resultInfo=@resultInfo  Where EDCOrdno=@EDCOrdno and Srlno=@Srlno";

                        // Fields absent from the reply become null through ?. and then empty
                        // strings through ToParameter, so those columns are set to '' rather than
                        // NULL.
                        SqlParameter[] _params = new SqlParameter[]
                        {
                            ToParameter("@TransactionDateTime", body.SelectToken("transactionDateTime")?.ToString()),
                            ToParameter("@MerchantTransactionId", body.SelectToken("merchantTransactionId")?.ToString()),
                            ToParameter("@MerchantReferenceNo", body.SelectToken("merchantReferenceNo")?.ToString()),
                            ToParameter("@TransactionAmount", body.SelectToken("transactionAmount")?.ToString()),
                            ToParameter("@AcquirementId", body.SelectToken("acquirementId")?.ToString()),
                            ToParameter("@RetrievalReferenceNo", body.SelectToken("retrievalReferenceNo")?.ToString()),
                            ToParameter("@AuthCode", body.SelectToken("authCode")?.ToString()),
                            ToParameter("@IssuerMaskCardNo", body.SelectToken("issuerMaskCardNo")?.ToString()),
                            ToParameter("@IssuingBankName", body.SelectToken("issuingBankName")?.ToString()),
                            ToParameter("@BankResponseCode", body.SelectToken("bankResponseCode")?.ToString()),
                            ToParameter("@BankResponseMessage", body.SelectToken("bankResponseMessage")?.ToString()),
                            ToParameter("@BankMid", body.SelectToken("bankMid")?.ToString()),
                            ToParameter("@BankTid", body.SelectToken("bankTid")?.ToString()),
                            ToParameter("@AcquiringBank", body.SelectToken("acquiringBank")?.ToString()),
                            ToParameter("@MerchantExtendedInfo", body.SelectToken("merchantExtendedInfo")?.ToString()),
                            ToParameter("@ExtendedInfo", body.SelectToken("extendedInfo")?.ToString()),
                            ToParameter("@Aid", body.SelectToken("aid")?.ToString()),
                            ToParameter("@PayMethod", body.SelectToken("payMethod")?.ToString()),
                            ToParameter("@CardType", body.SelectToken("cardType")?.ToString()),
                            ToParameter("@CardScheme", body.SelectToken("cardScheme")?.ToString()),
                            ToParameter("@TID", upi_detail.TID),
                            ToParameter("@resultInfo", resInfo?.ToString()),
                            ToParameter("@EDCOrdno", ArgumentData.merchantTransactionId),
                            ToParameter("@Srlno", ArgumentData.srlno)
                        };

                        // The affected row count is ignored, so a missing UPIDetails row still
                        // returns true.
                        db.ExecuteQuery(_qry, _params);

                        // Set only after the update succeeds; an exception from the update leaves
                        // APIStatus unchanged.
                        ArgumentData.APIStatus = resInfo.SelectToken("resultStatus").ToString();

                        return true;
                    }
                    else
                    {
                        // Still pending: APIStatusMessage already holds the raw reply and
                        // APIStatus is untouched.
                        return false;
                    }
                }
            }
            catch (WebException webEx)
            {
                // An HTTP error status also arrives here as WebException and returns false, the
                // same as a pending result.
                ArgumentData.APIStatusMessage = webEx.Message;
                Helper.LogWrite(webEx, "");
                return false;
            }
        }

        /// <summary>
        /// Maps null to an empty string so every parameter has a value; the SQL type is inferred
        /// from the string.
        /// </summary>
        private static SqlParameter ToParameter(string name, string value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }
    }
}
