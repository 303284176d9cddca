/*
 * Starts a payment for a merchant identified by the route id or, when no id is given, by the
 * request host. The merchant is looked up through dbCalls, and a missing, failed or agentless
 * result gets the Invalid view. A valid result is stamped with a new request id, dealer and time,
 * and then encrypted under a cache key built from the user id and request id. It may also take an
 * amount from the query string before it is cached in Redis and rendered on the Index view.
 */
using PaymentGateway.Handler;
using PaymentGateway.Helper;
using PaymentGateway.Models;
using PaymentGateway.Repository;
using Shared.Extensions;
using Shared.Helper;
using Shared.Models.Enum;
using System;
using System.Linq;
using System.Web.Mvc;

namespace PaymentGateway.Controllers
{
    public class PayController : BaseController
    {
        public PayController(IDbCalls _dbCalls, ICcAvenueHelper _ccAvenueHelper, IEncryptDecrypt encrypt, IRedisHelper redisHelper, IBadRequestCounter badRequestCounter,
            IEmailHelper emailHelper) : base(_dbCalls, _ccAvenueHelper, encrypt, redisHelper, badRequestCounter, emailHelper) { }
        [HttpGet]
        public ActionResult Index(string id = "")
        {
            if (string.IsNullOrEmpty(id))
            {
                var host = Request.Url.Host;
                if (!string.IsNullOrEmpty(host))
                {
                    var lowerValue = host.ToLower();
                    if (lowerValue == "www.misavan.online" || lowerValue == "misavan.online")
                    {
                        return ProcessRequest("bradetec", "www.misavan.online");
                    }
                    else
                    {
                        // On any other host, the first dot-separated label is taken as the
                        // merchant id, so "abc.x.y" gives "abc".
                        id = host.Split('.')[0];
                        return ProcessRequest(id, host);
                    }
                }
                Logger.Error("Incorrect Pay Request " + id);
                return View("Invalid");
            }
            else
            {
                // An explicit id is always looked up against the site's main host name, whatever
                // host the request came in on.
                return ProcessRequest(id, "www.misavan.online");
            }
        }

        private ActionResult ProcessRequest(string id, string hostName)
        {
            // An id that sanitizes to empty is rejected before any lookup is made.
            var inData = id.GetSanitizedValue();
            if (string.IsNullOrEmpty(inData))
            {
                return View("Invalid");
            }
            var resp = dbCalls.GetMerchantExistAsync(inData, hostName);

            if (resp == null)
            {
                Logger.Error("Pay->Index->GetMerchantExist is null for " + inData);
                return View("Invalid");
            }
            if (resp.ResponseStatus != Status.Success)
            {
                Logger.LogData("Invalid", "Pay", "Status Is False " + resp.ErrorMessage);
                return View("Invalid");
            }


            var paymentMode = (int)PaymentVia.MisaVan;

            // A merchant without an agent is logged and reported by email, and the request is
            // still refused.
            if (resp.AgentId == Guid.Empty)
            {
                string message = $"Agent Id is Empty for ID-> {id} PaymentMode-> {paymentMode} HostName-> {hostName}";
                Logger.Error(message);
                emailHelper.RunAsync(message, "Agent Id Missing", EmailType.LogExceptionEmail);
                return View("Invalid");
            }

            resp.RequestId = Guid.NewGuid();
            resp.PayVia = paymentMode;
            resp.Dealer = Environments.GetDealerId;
            resp.RequestOn = DateTime.Now;
            var cacheKey = KeyGenerator.NewKey(resp.UserId, resp.RequestId);
            LogData("Pay Controller", "Index Method", "Cache key", cacheKey);

            // DummyData is computed before any query-string amount is applied below.
            resp.DummyData = encryptDecrypt.EncryptString(cacheKey, resp);
            var qs = base.HttpContext.Request.QueryString;

            if (qs.HasKeys())
            {
                // The amount key is matched case-insensitively. Only a value that parses as a
                // decimal above zero, as in "?Amount=250.50", replaces the merchant's amount; any
                // other value is ignored.
                var amountKeys = qs.AllKeys.Where(f => f.Equals("amount", StringComparison.OrdinalIgnoreCase)).Any();
                if (amountKeys)
                {
                    var amountKey = qs.AllKeys.Where(f => f.Equals("amount", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (Decimal.TryParse(qs[amountKey], out Decimal parsedValue))
                    {
                        if (parsedValue > 0)
                        {
                            resp.Amount = parsedValue;
                        }
                    }
                }
            }

            LogData("Pay Controller", "Index Method", "DummyData", resp.DummyData);
            // The response is cached under the same key that encrypted DummyData, with 5 passed as
            // the expiry argument.
            redisHelper.Set<MakePaymentResponse>(cacheKey, resp, 5);
            return View("Index", resp);
        }

    }
}
