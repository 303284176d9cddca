/*
 * Receives the gateway's posted reply on a success or a failure endpoint and turns it into a
 * stored, reported payment outcome. ExtractData decrypts the reply and checks the order number and
 * the ids carried in merchant_param fields. It then checks the amount either against a Redis entry
 * left by MakePaymentController.PayMerchant or against the stored payment request. Failed checks
 * are counted and stored with the reply, and the outcome is Completed only when storage succeeded,
 * the order status is true, the reply was approved and the count is zero. It then makes or reuses
 * a short link, sends a message and emails, and returns the status to the view.
 */
using Newtonsoft.Json;
using PaymentGateway.Handler;
using PaymentGateway.Helper;
using PaymentGateway.Models;
using PaymentGateway.Repository;
using Shared.Extensions;
using Shared.Helper;
using Shared.Models.CcAvenue;
using Shared.Models.Enum;
using Shared.Models.Google.Shortner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static Shared.Extensions.NameValueCollectionExtension;

namespace PaymentGateway.Controllers
{
    public class PaymentResponseController : BaseController
    {
        public PaymentResponseController(IDbCalls _dbCalls
                                        , ICcAvenueHelper _ccAvenueHelper
                                        , IEncryptDecrypt _encrypt
                                        , IRedisHelper redisHelper
                                        , IBadRequestCounter badRequestCounter
                                        , IEmailHelper emailHelper
                                        , IWhatsAppMessage whatsAppHelper
                                        , IShortUrl shortUrl)
                                        : base(_dbCalls, _ccAvenueHelper, _encrypt, redisHelper, badRequestCounter, emailHelper, whatsAppHelper, shortUrl)
        {
        }
        // GET: PaymentResponse
        public ActionResult Index()
        {
            return View("Error");
        }
        public ActionResult Failed()
        {
            return View("Error", (object)" PaymentResponse");
        }

        /// <summary>
        /// Success callback; the referrer attribute runs first, and a null form shows the error
        /// view.
        /// </summary>
        [HttpPost]
        [ValidateCcAvenueResponseReferrer]
        public ActionResult Index(FormCollection formCollection)
        {
            if(formCollection == null)
            {
                Logger.Error("PaymentResponseController->Success->Post Collection is Null");
                return View("Error");
            }
            var op =  ExtractData(formCollection, "PaymentResponse->Success-> ");
            return View("Success", op);
        }

        [HttpPost]
        [ValidateCcAvenueResponseReferrer]
        public ActionResult Failed(FormCollection formCollection)
        {
            if (formCollection == null)
            {
                Logger.Error("PaymentResponseController->Failed->Post Collection is Null");
                return View("Error");
            }
            var op = ExtractData(formCollection, "PaymentResponse->Failure-> ");
            // Renders the view named after the action, Failed, with the extracted status.
            return View(op);
        }

        /// <summary>
        /// Every outcome flows through resp; validationError counts failed checks, and only a count
        /// of zero lets the final status stay Completed.
        /// </summary>
        private PGStatusResponse ExtractData(FormCollection formCollection, string logInfo)
        {
            PaymentGatewayResponse op;
            Logger.Info(logInfo + formCollection.ToJson());
            var val = formCollection.GetSanitizedValue("encResp");
            var orderno = formCollection.GetSanitizedValue("orderNo");
            var resp = new PGStatusResponse();
            int validationError = 0;
            bool amountValStatus = false;
            Models.Merchant.MerchantDetails MerchantDetail = null;
            // A null result or a non-Completed status skips all checks and leaves resp as a fresh
            // PGStatusResponse.
            op = ccAvenueHelper.DecryptData(formCollection, val, base.HttpContext.Request.Url.Host);
            if (op == null)
            {
                Logger.Error(logInfo + "->ExtractData-> Op is Null");
            }
            else if (op.ResponseStatus != Status.Completed)
            {
                Logger.Error(logInfo + "->ExtractData-> Op.Status is False");
            }
            else if (op.DecryptedData != null)
            {
                var decryptedData = op.DecryptedData;

                // An orderNo that does not parse becomes Guid.Empty and is rejected the same way
                // as an empty one.
                Guid.TryParse(orderno, out Guid inputOrderNo);
                if (inputOrderNo == Guid.Empty)
                {
                    Logger.Error(logInfo + "->ExtractData-> inputOrderNo is Empty");
                }
                else if (Guid.TryParse(decryptedData.order_id, out Guid _orderId) && _orderId != Guid.Empty)
                {
                    if (inputOrderNo == _orderId)
                    {
                        // Profile, dealer and transaction ids in merchant_param1 to 3 must be
                        // non-empty Guids, while merchant_param5 only has to parse, so an empty
                        // agent id passes here; a failed parse leaves the id as Guid.Empty and
                        // processing continues.
                        if (!Guid.TryParse(decryptedData.merchant_param1, out Guid _userProfileId) || _userProfileId == Guid.Empty)
                        {
                            Logger.Error(logInfo + "->ExtractData-> merchant_param1 is IsValid");
                            validationError++;
                        }

                        if (!Guid.TryParse(decryptedData.merchant_param2, out Guid _dealerId) || _dealerId == Guid.Empty)
                        {
                            Logger.Error(logInfo + "->ExtractData-> merchant_param2 is IsValid");
                            validationError++;
                        }

                        if (!Guid.TryParse(decryptedData.merchant_param3, out Guid _transactionRequestId) || _transactionRequestId == Guid.Empty)
                        {
                            Logger.Error(logInfo + "->ExtractData-> merchant_param3 is IsValid");
                            validationError++;
                        }

                        if (!Guid.TryParse(decryptedData.merchant_param5, out Guid _agentId))
                        {
                            Logger.Error(logInfo + "->ExtractData-> merchant_param5 is IsValid");
                            validationError++;
                        }


                        // The IP in merchant_param4 is compared with the UserIp header, but a
                        // mismatch is only logged and does not add to validationError.
                        var actualIpAddress = base.Request.Headers["UserIp"];
                        var responseManMadeIpAddress = decryptedData.merchant_param4;

                        if (string.IsNullOrEmpty(responseManMadeIpAddress) || (actualIpAddress != responseManMadeIpAddress))
                        {
                            Logger.Error(logInfo + "->ExtractData-> IpAddress Not Matching " + actualIpAddress + " != " + responseManMadeIpAddress);

                        }
                        // An agent id equal to the configured dealer id selects the merchant flow;
                        // any other value is checked against the stored payment request.
                        var MerchantDealer = Shared.Helper.Environments.GetDealerId;

                        if (_agentId == MerchantDealer)
                        {
                            // Built from the same three ids, in the same order, as the key
                            // PayMerchant wrote.
                            var encryptionKeyContent = KeyGenerator.NewKey(_userProfileId, _transactionRequestId, _agentId);
                            MerchantDetail = redisHelper.Get<Models.Merchant.MerchantDetails>(encryptionKeyContent);
                            if (MerchantDetail == null || MerchantDetail.ResponseStatus != Status.Completed)
                            {
                                Logger.Error("Cache Response is Null or False for Key: " + encryptionKeyContent);
                                validationError++;
                                // With a missing or non-Completed entry the amount can still count
                                // as valid, but only when the entry exists, its status is not
                                // Completed and the amounts match.
                                amountValStatus = MerchantDetail != null && MerchantDetail.ResponseStatus != Status.Completed && decryptedData.amount == MerchantDetail.Amount;
                            }
                            else if (decryptedData.amount == MerchantDetail.Amount)
                            {
                                amountValStatus = true;
                            }
                            else
                            {
                                Logger.Error(logInfo + "->cacheResposne-> decryptedData.amount is Not IsValid");
                                validationError++;
                            }

                            // MerchantDetail is non-null whenever amountValStatus is true; the
                            // recorded status is Completed when the gateway's OrderStatus is true,
                            // otherwise Failed.
                            if (amountValStatus)
                            {
                                dbCalls.GetUserProfileDetialsViaPayNow(new PayNowRequestDetails
                                {
                                    ProfileId = _userProfileId,
                                    MobileNo = MerchantDetail.MobileNumber,
                                    EmailAddress = MerchantDetail.EmailAddress,
                                    FirstName = MerchantDetail.FirstName,
                                    LastName = MerchantDetail.LastName,
                                    Location = MerchantDetail.City,
                                    IpAddress = Environments.GetUserIpAddress,
                                    PaymentUrl = "",
                                    Amount = decryptedData.amount,
                                    RequestedOn = MerchantDetail.RequestOn.ToString(),
                                    TranxReqId = MerchantDetail.RequestId,
                                    Status = (amountValStatus && decryptedData.OrderStatus) ? PaymentStatus.Completed : PaymentStatus.Failed,
                                    Percentage = 4.0M

                                });
                            }

                            // The entry is removed whether or not the amount matched, so a second
                            // reply for the same ids finds nothing and adds an error.
                            redisHelper.Remove(encryptionKeyContent);
                        }
                        else
                        {
                            //// Old Way of Paynow
                            var parameter = new MakePaymentRequest()
                            {
                                UserProfileId = _userProfileId,
                                TransactionRequestId = _transactionRequestId
                            };
                            // Non-merchant flow: amount and dealer must match the stored request,
                            // and a failed lookup counts one error.
                            var dbDataOnRequest = dbCalls.GetPaymentRequest(parameter);
                            if (dbDataOnRequest.ResponseStatus == Status.Completed)
                            {
                                if (decryptedData.amount != dbDataOnRequest.Amount)
                                {
                                    Logger.Error(logInfo + "->ExtractData-> decryptedData.amount is Not IsValid");
                                    validationError++;
                                }

                                if (_agentId != dbDataOnRequest.Dealer)
                                {
                                    Logger.Error(logInfo + $"->ExtractData-> DbDataOnRequest.UserId is Not IsValid {_agentId} {dbDataOnRequest.Dealer}");
                                    validationError++;
                                }
                            }
                            else
                            {
                                Logger.Error(logInfo + $"->ExtractData-> GetPaymentRequest Status Failed Profile Id{_userProfileId} TransId{_transactionRequestId}");
                                validationError++;
                            }

                        }

                        // Set whenever the order numbers match, whatever validationError reached;
                        // the count is stored with the reply and tested again after the insert.
                        decryptedData.IsApprovedByValidated = true;
                    }
                    else
                    {
                        Logger.Error(logInfo + $"->ExtractData-> inputOrderNo != _orderId {inputOrderNo} != {_orderId}");
                    }
                }
                else
                {
                    Logger.Error(logInfo + " -> order_id " + decryptedData.order_id + " is Not Valid");
                }

                // Stores the raw posted orderNo and the error count alongside the decrypted reply.
                decryptedData.OrderIdInResponse = orderno;
                decryptedData.ValidationErrorCount = validationError;
                resp = dbCalls.InsertCcAvenueResponse(decryptedData);
                // Example: insert Completed, OrderStatus true and approved true give Completed
                // here, but validationError is still checked below.
                if (resp.ResponseStatus == Status.Completed 
                    && decryptedData.OrderStatus
                    && decryptedData.IsApprovedByValidated)
                {

                    resp.ResponseStatus = Status.Completed;
                }
                else
                {

                    resp.ResponseStatus = Status.Failed;
                }

            }


            // Final gate: for example, OrderStatus true with one amount mismatch gives
            // validationError 1 and therefore Failed.
            if (resp.ResponseStatus == Status.Completed
                && validationError == 0)
            {
                resp.ResponseStatus = Status.Completed;
            }
            else
            {
                resp.ResponseStatus = Status.Failed;

            }
            var time = DateTime.Now.ToString() + " ";
            Logger.Info(logInfo + "End Status " + resp.ResponseStatus.ToString());
            shortUrl.hostname = Request.Url.Host;
            // Uses the short link returned by the insert if there is one; otherwise it generates
            // one from merchant_param1 and order_id and saves it only when order_id parses.
            var shortResponse = string.IsNullOrEmpty(resp.ShortUrl) ? shortUrl.GenerateShortLink(op?.DecryptedData?.merchant_param1, op?.DecryptedData?.order_id) : new UrlShortnerResponse() { shortUrl = resp.ShortUrl };
            if (string.IsNullOrEmpty(resp.ShortUrl))
            {
                if (!string.IsNullOrEmpty(shortResponse?.shortUrl) && Guid.TryParse(op?.DecryptedData?.order_id, out Guid orderId))
                {
                    dbCalls.UpdatePaymentURL(orderId, shortResponse?.shortUrl);
                }
            }
            // Completed outcomes are reported as Completed; all others are reported as Rejected
            // with the failure message.
            string message = resp.ResponseStatus == Status.Completed ? "New Payment is " + Status.Completed.ToString() + " Done at " + shortResponse?.shortUrl + " for " + resp.Amount + " at " + time : "New Payment is " + Status.Rejected.ToString() + " at " + shortResponse?.shortUrl + " for " + resp.Amount + " at " + time + " due to " + resp.FailureMessage;
            resp.ShortUrl = shortResponse?.shortUrl;
            whatsAppHelper.TriggerWhatsApp(message);
            emailHelper.SendMailWithBuildingBody(logInfo, new object[] { resp, op?.DecryptedData, MerchantDetail });
            // Ids fall back to Guid.Empty when missing or unparsable; the stored reply read back
            // here is what the customer is emailed.
            var _parameter = new MakePaymentRequest()
            {
                UserProfileId = Guid.TryParse(op?.DecryptedData?.merchant_param1, out Guid profileId) ? profileId : Guid.Empty,
                TransactionRequestId = Guid.TryParse(op?.DecryptedData?.order_id, out Guid transactionId) ? transactionId : Guid.Empty
            };
            var res = dbCalls.GetCcAvenueResponse(_parameter);
            // MerchantDetail is non-null only when the merchant flow found a cache entry, so op
            // and its decrypted data are non-null here.
            if (MerchantDetail != null)
            {
                SendEmailToUser(MerchantDetail.EmailAddress, SendEmailType.CustomerGatewayReponse, res, "Payment Gateway Response from C2C");
                object[] objects = new object[]
                {
                    resp, op.DecryptedData, MerchantDetail
                };
                // objects holds a reference to MerchantDetail, so this OrderStatus update is
                // included in the merchant email.
                MerchantDetail.OrderStatus = res.OrderStatus;
                SendEmailToUser(MerchantDetail.MerchantEmailAddress, Shared.Models.Enum.SendEmailType.MerchantGatewayReponse, objects, "Payment Gate Response for Merchant");
            }
            return resp;
        }
    }

}
