/*
 * Runs the customer side of a payment before it is handed to the payment gateway. Initiate checks
 * the request ids and loads the payment request. It then shows either the pay form, after
 * encrypting the request into a hidden DummyData token and caching it in Redis, or the earlier
 * gateway result. Create and PayMerchant receive the form post and pass it through
 * PerformBasicValidation, which checks the token against the cache and fills the shared cacheValue
 * field. They then post the built body to the gateway URL. PayMerchant also re-caches the result
 * under a three-part key that PaymentResponseController reads when the gateway replies.
 */
using Fluentx.Mvc;
using NWebsec.Mvc.HttpHeaders;
using PaymentGateway.Handler;
using PaymentGateway.Helper;
using PaymentGateway.Models;
using PaymentGateway.Repository;
using Shared.Extensions;
using Shared.Helper;
using Shared.Models.Enum;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using static Shared.Extensions.StringExtension;

namespace PaymentGateway.Controllers
{
    public class MakePaymentController : BaseController
    {
        /// <summary>
        /// Set only by PerformBasicValidation, which clears it and then loads the Redis entry;
        /// Create and PayMerchant read it only after that method returns null, which means the
        /// entry was found with Completed status.
        /// </summary>
        MakePaymentResponse cacheValue;
        public MakePaymentController()
        { }
        public MakePaymentController(IDbCalls _dbCalls
                                        , ICcAvenueHelper _ccAvenueHelper
                                        , IEncryptDecrypt encrypt
                                        , IRedisHelper redisHelper
                                        , IBadRequestCounter badRequestCounter
                                        , IEmailHelper emailHelper
                                        , IWhatsAppMessage whatsAppHelper
                                        , IShortUrl shortUrl)
                                        : base(_dbCalls, _ccAvenueHelper, encrypt, redisHelper, badRequestCounter, emailHelper, whatsAppHelper, shortUrl)
        {
        }
        // GET: MakePayment
        public ActionResult Index()
        {
            return View("Index");
        }

        protected ActionResult Index(string message)
        {
            return View("Index");
        }
        /// <summary>
        /// Both ids must parse as non-empty Guids and IsMaxMindValid must pass; every failure path
        /// ends at the not-authorized view at the bottom.
        /// </summary>
        [HttpGet]
        public ActionResult Initiate(string profileId, string transactionRequestId)
        {
            if (Guid.TryParse(profileId, out Guid profile) && profile != Guid.Empty
                && Guid.TryParse(transactionRequestId, out Guid trans) && trans != Guid.Empty)
            {
                if (MaxMindSecurity.IsMaxMindValid())
                {
                    var parameter = new MakePaymentRequest()
                    {
                        UserProfileId = profile,
                        TransactionRequestId = trans,
                    };
                    var eligibility = dbCalls.GetPaymentRequest(parameter);
                    if (eligibility.ResponseStatus == Status.Completed
                        && eligibility.PayVia == PayVia.CommunityToCustomer)
                    {
                        if (eligibility.PaymentStatus == PaymentStatus.Pending)
                        {
                            // This key from the profile and transaction ids is both the encryption
                            // key for DummyData and the Redis key; PerformBasicValidation rebuilds
                            // it from the posted UserId and RequestId, so the same id pair must
                            // come back with the form.
                            var key = KeyGenerator.NewKey(profile, trans);
                            // DummyData is set before caching, so the cached copy holds the same
                            // token the view renders and the later post can be compared against
                            // it.
                            eligibility.DummyData = encryptDecrypt.EncryptString(key, eligibility);

                            // PerformBasicValidation removes this entry when it reads it, so each
                            // rendered form can pass validation once.
                            redisHelper.Set(key, eligibility, 5);
                            return View("Initiate", eligibility);
                        }
                        else
                        {
                            // A request that is no longer pending shows the stored gateway reply
                            // instead of a new form.
                            var pgResponse = dbCalls.GetCcAvenueResponse(parameter);
                            if (pgResponse?.ResponseStatus == Status.Completed
                                && pgResponse.BoolOrderStatus
                                && pgResponse.IsApprovedByValidated)
                            {
                                pgResponse.ResponseStatus = Status.Completed;

                            }
                            shortUrl.hostname = Request.Url.Host;
                            // A stored short link is reused; only when none is stored is a new one
                            // generated, and it is saved against the transaction and copied onto
                            // the response only if it came back non-empty.
                            var shortResponse = string.IsNullOrEmpty(pgResponse.ShortUrl) ? shortUrl.GenerateShortLink(profile, trans) : new Shared.Models.Google.Shortner.UrlShortnerResponse() { shortUrl = pgResponse.ShortUrl };
                            if (string.IsNullOrEmpty(pgResponse.ShortUrl))
                            {
                                if (!string.IsNullOrEmpty(shortResponse?.shortUrl))
                                {
                                    dbCalls.UpdatePaymentURL(trans, shortResponse?.shortUrl);
                                    pgResponse.ShortUrl = shortResponse.shortUrl;
                                }
                            }

                            // The customer is emailed the stored reply every time this branch is
                            // reached.
                            SendEmailToUser(eligibility.EmailAddress, SendEmailType.CustomerGatewayReponse, pgResponse, "Payment Gateway Response from C2C");
                            return ReturnView("AlreadyPaid", pgResponse);
                        }

                    }
                    // Reached when the request is not Completed or is not a CommunityToCustomer
                    // payment; a failed IsMaxMindValid skips this log and goes straight to the
                    // fallback view.
                    LogData("MakePayment", "Initiate", "Db Call Failed", profileId, transactionRequestId, eligibility.ErrorMessage);
                }
            }
            else
            {
                LogData("MakePayment", "Initiate", "IF Condition Failed. ProfileId: ", profileId, " TransactionRequestId: ", transactionRequestId);
            }
            return MakePaymentErrorView(constants.NotAuthorizedMessage);
        }
        /// <summary>
        /// Public wrapper over View that renders a named view with the given model.
        /// </summary>
        public ViewResult ReturnView(string Name, object data)
        {
            return View(Name, data);
        }

        /// <summary>
        /// Merchant payment entry. Inside this method Request is the posted MerchantDetails, not
        /// the controller's HTTP request, which is why the host is read through
        /// HttpContext.Request.
        /// </summary>
        [HttpPost]
        [ValidateReCaptcha]
        [ValidateSecureHiddenInputs(hiddenInputKeys: new[] { "DummyData", "AgentCode", "AgentId", "RequestId" })]
        [ValidateInput(false)]
        public ActionResult PayMerchant(Models.Merchant.MerchantDetails Request)
        {
            try
            {
                if (Request == null)
                {
                    LogData("MakePayment", "PayMerchant", "Request Data is in null, ");
                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }
                // An agent code that sanitizes to empty is rejected before any database lookup.
                var rawAgentCode = StringExtension.GetSanitizedValue(Request.AgentCode);
                if (string.IsNullOrEmpty(rawAgentCode))
                {
                    LogData("MakePayment", "PayMerchant", "agentCode Is Not Valid. Raw Value is " + Request.AgentCode);

                    return MakePaymentErrorView(constants.NotAuthorizedMessage);

                }

                var host = HttpContext.Request.Url.Host;
                // The merchant must exist for this agent code on the current host; null means no
                // match.
                var merchantDetails = dbCalls.GetMerchantExistAsync(rawAgentCode, host);
                if (merchantDetails == null)
                {
                    LogData("MakePayment", "PayMerchant", "agentCode Is Not InCorrect " + Request.AgentCode);

                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }
                // The posted MerchantDetails is passed as a MakePaymentResponse; with
                // "PayMerchant" the validation also copies the customer's name, contact, note and
                // card fields onto cacheValue.
                var clientRequest = PerformBasicValidation(Request, "PayMerchant");
                if (clientRequest != null)
                    return clientRequest;

                // Dealer comes from the entry cached at Initiate, not from the posted form.
                if (cacheValue.Dealer == Guid.Empty)
                {
                    LogData("MakePayment", "PayMerchant", "MerchantDealer Is Empty ");
                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }
                // Re-cached with Completed status under (UserId, RequestId, Dealer); ExtractData
                // in PaymentResponseController reads an entry keyed by three ids from the gateway
                // reply, so both sides must use the same ids in the same order.
                cacheValue.RequestOn = DateTime.Now;
                var key = KeyGenerator.NewKey(Request.UserId, Request.RequestId, Request.Dealer);
                cacheValue.ResponseStatus = Status.Completed;
                redisHelper.Set(key, cacheValue, 25);
                var url = ccAvenueHelper.Url();
                var body = ccAvenueHelper.BuildBody(cacheValue, HttpContext.Request.Url.Host);
                return this.RedirectAndPost(url, body);

            }
            catch (Exception ex)
            {
                // Any exception is logged and emailed as an exception report, and the user sees
                // the unexpected-error view; Create logs but sends no email.
                Logger.Error($"MakePayment ->Create", ex);
                emailHelper.RunAsync(ex.GetExceptionMessages(), "Exception MakePayment->Create", Shared.Models.Enum.EmailType.ExceptionOccured);
                return MakePaymentErrorView(constants.UnExpectedErrorMessage);
            }
        }


        /// <summary>
        /// Returns null when every check passes and leaves cacheValue holding the validated Redis
        /// entry; otherwise returns the not-authorized view, so callers must test for null before
        /// touching cacheValue.
        /// </summary>
        private ActionResult PerformBasicValidation(MakePaymentResponse response, string methodHit)
        {
            // Cleared first so no value from an earlier call survives into this one.
            cacheValue = null;
            // Check1 and Check2 must arrive empty and ConfirmCheckBox false, while AgreeCheckBox
            // must be true; any other value rejects the post.
            if (!string.IsNullOrEmpty(response.Check1))
            {
                LogData("MakePayment", methodHit, "Response Data Check1 Object is not null, " + response.Check1);

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            if (!string.IsNullOrEmpty(response.Check2))
            {
                LogData("MakePayment", methodHit, "Response Data Check2 Object is not null, " + response.Check2);

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            if (response.ConfirmCheckBox)
            {
                LogData("MakePayment", methodHit, "Response Data ConfirmCheckBox is true");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            if (!response.AgreeCheckBox)
            {
                LogData("MakePayment", methodHit, "Response Data AgreeCheckBox is false, ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            if (string.IsNullOrEmpty(response.DummyData))
            {
                LogData("MakePayment", methodHit, "Response Data DummyData Object is Empty, ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            if (response.UserId == Guid.Empty)
            {
                LogData("MakePayment", methodHit, "Response Data UserId Object is Empty, ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }

            if (response.RequestId == Guid.Empty)
            {
                LogData("MakePayment", "Create", "Response Data RequestId Object is Empty, ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            // This is the same key Initiate built from the profile and transaction ids, so
            // decryption only works for the id pair the token was issued for.
            var encryptionKeyContent = KeyGenerator.NewKey(response.UserId, response.RequestId);
            LogData("Cache key", encryptionKeyContent);
            var decryptObj = encryptDecrypt.Decrypt<MakePaymentResponse>(encryptionKeyContent, response.DummyData);
            if (decryptObj == null)
            {
                LogData("MakePayment", "Create", "Decrypt Object is in null, " + encryptionKeyContent + " >>> ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }

            if (decryptObj.ResponseStatus != Status.Completed)
            {
                LogData("MakePayment", "Create", "Decrypt Object Status is false, " + encryptionKeyContent + " >>> ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }

            // The decrypted ids must equal the posted UserId and RequestId.
            if (decryptObj.RequestId != response.RequestId
                || decryptObj.UserId != response.UserId)
            {
                LogData("MakePayment", "Create", "Decrypt RequestId and UserId Doesnot Match with Response RequestId and UserId, RequestId>>" + decryptObj.RequestId.ToString() + ">>" + response.RequestId.ToString() + " , UserId>>" + decryptObj.UserId.ToString() + ">>" + response.UserId.ToString() + " >>> errorcode >> ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }

            // Removed right after reading, whatever the later checks decide, so a repeated post
            // with the same token finds null and is rejected.
            cacheValue = redisHelper.Get<MakePaymentResponse>(encryptionKeyContent);
            redisHelper.Remove(encryptionKeyContent);
            if (cacheValue == null || cacheValue.ResponseStatus != Status.Completed)
            {
                LogData("MakePayment", "Create", "cacheValue Object is null or cacheValue Status is false, ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }

            // The posted token must equal the one cached at Initiate. Each mismatch is counted
            // against the caller's IP; at 50 or more an error is logged, and in either case the
            // post is rejected.
            if (cacheValue.DummyData != response.DummyData)
            {
                LogData("Dummy Data: <br/>", cacheValue.DummyData, "Response Data: <br/>", response.DummyData);
                var badReqCount = badRequestCounter.InsertBadRequest(Shared.Helper.Environments.GetUserIpAddress);

                if (badReqCount >= 50)
                {
                    Shared.Helper.Logger.Error($"MakePayment BadRequestCount is {badReqCount}");
                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }
                else
                {
                    LogData("MakePayment", "Create", "cacheValue DummyData is not match with response's DummyData, cache->" + cacheValue.DummyData + " response->" + response.DummyData + " decryptObj->" + decryptObj.DummyData);
                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }
            }

            // Third cross-check, this time between the decrypted ids and the cached entry.
            if (decryptObj.RequestId != cacheValue.RequestId
                || decryptObj.UserId != cacheValue.UserId)
            {
                LogData("MakePayment", "Create", "Decrypt RequestId and UserId Doesnot Match with cacheValue RequestId and UserId, RequestId>>" + decryptObj.RequestId.ToString() + ">>" + cacheValue.RequestId.ToString() + " , UserId>>" + decryptObj.UserId.ToString() + ">>" + cacheValue.UserId.ToString() + " >>> errorcode >> ");

                return MakePaymentErrorView(constants.NotAuthorizedMessage);
            }
            // The amount later sent to the gateway is taken from the posted form, not from the
            // cache.
            cacheValue.Amount = response.Amount;

            // For PayMerchant the customer details from the form replace the cached ones; Create
            // keeps the cached values.
            if (methodHit == "PayMerchant")
            {
                cacheValue.FirstName = response.FirstName;
                cacheValue.LastName = response.LastName;
                cacheValue.EmailAddress = response.EmailAddress;
                cacheValue.MobileNumber = response.MobileNumber;
                cacheValue.RequestId = response.RequestId;
                cacheValue.CustomerNote = response.CustomerNote;
                cacheValue.CardNumberToUse = response.CardNumberToUse;
                redisHelper.Remove(encryptionKeyContent);
            }
            return null;
        }

        /// <summary>
        /// Customer payment post from the Initiate form; the attribute checks the hidden DummyData,
        /// UserId and RequestId before PerformBasicValidation runs.
        /// </summary>
        [HttpPost]
        [ValidateReCaptcha]
        [ValidateSecureHiddenInputs(hiddenInputKeys: new[] { "DummyData", "UserId", "RequestId" })]
        [ValidateInput(false)]
        public ActionResult Create(MakePaymentResponse response)
        {
            try
            {
                if (response == null)
                {
                    LogData("MakePayment", "Create", "Response Data is in null, ");

                    return MakePaymentErrorView(constants.NotAuthorizedMessage);
                }

                var clientRequest = PerformBasicValidation(response, "Create");
                if (clientRequest != null)
                    return clientRequest;

                // cacheValue is non-null here because validation returned null.
                var url = ccAvenueHelper.Url();
                var body = ccAvenueHelper.BuildBody(cacheValue, this.Request.Url.Host);
                return this.RedirectAndPost(url, body);

            }
            catch (Exception ex)
            {
                Logger.Error($"MakePayment ->Create", ex);
                return MakePaymentErrorView(constants.UnExpectedErrorMessage);
            }

        }


    }
}
