/*
 * Base controller that holds the injected services shared by the payment controllers and adds
 * no-cache and security response headers to their responses. Unhandled action exceptions are
 * logged, emailed and turned into a redirect to the error handler. Derived controllers use its
 * helpers to log comma-joined values with the tracker id, to redirect to the make-payment page
 * with a message, or to email a transaction receipt. The receipt path picks a success or failure
 * template from a BoolOrderStatus property, downloads that template, and fills each $Name$
 * placeholder from the data's properties or dictionary entries.
 */
using NWebsec.Mvc.HttpHeaders;
using PaymentGateway.Handler;
using PaymentGateway.Helper;
using PaymentGateway.Repository;
using Shared.Extensions;
using Shared.Helper;
using Shared.Models;
using Shared.Models.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Mvc;
using static PaymentGateway.Helper.ExceptionExtension;

namespace PaymentGateway.Controllers
{
    /// <summary>
    /// These header attributes are inherited, so they apply to every action of every derived
    /// controller.
    /// </summary>
    [SetNoCacheHttpHeaders]
    [XContentTypeOptions]
    [XDownloadOptions]
    [XFrameOptions(Policy = XFrameOptionsPolicy.SameOrigin)]
    [XXssProtection]
    public class BaseController : Controller
    {

        public readonly IDbCalls dbCalls;
        public readonly ICcAvenueHelper ccAvenueHelper;
        public readonly IEncryptDecrypt encryptDecrypt;
        public readonly IRedisHelper redisHelper;
        public readonly IBadRequestCounter badRequestCounter;
        public readonly IEmailHelper emailHelper;
        public readonly IWhatsAppMessage whatsAppHelper;
        public readonly IShortUrl shortUrl;


        /// <summary>
        /// The WhatsApp and short-URL services default to null, so a derived controller that leaves
        /// them out leaves those fields null. SendEmailToUser falls back to whatsAppHelper when
        /// sending mail throws.
        /// </summary>
        public BaseController(IDbCalls _dbCalls
            , ICcAvenueHelper _ccAvenueHelper
            , IEncryptDecrypt _encrypt
            , IRedisHelper _redisHelper, IBadRequestCounter badRequestCounter
            , IEmailHelper emailHelper
            , IWhatsAppMessage whatsAppHelper = null
            , IShortUrl shortUrl = null
            )
        {
            this.dbCalls = _dbCalls;
            ccAvenueHelper = _ccAvenueHelper;
            encryptDecrypt = _encrypt;
            this.badRequestCounter = badRequestCounter;
            this.redisHelper = _redisHelper;
            this.emailHelper = emailHelper;
            this.whatsAppHelper = whatsAppHelper;
            this.shortUrl = shortUrl;
        }
        /// <summary>
        /// The parameterless constructor leaves every service field null.
        /// </summary>
        public BaseController(){ }

        protected override void OnException(ExceptionContext filterContext)
        {
            // Marking the exception handled stops it from propagating, so the redirect below
            // replaces the default error page.
            filterContext.ExceptionHandled = true;
            Logger.Error("Base Controller Exception", filterContext.Exception);
            emailHelper.RunAsync("Exception Occurred", filterContext.Exception.ToDetailedString(), EmailType.LogExceptionEmail);
            filterContext.Result = RedirectToAction("Index", "ErrorHandler");
        }

        /// <summary>
        /// The current user tracker id is appended to the message. By default the text is
        /// constants.NotAuthorizedMessage followed by that id.
        /// </summary>
        protected ActionResult MakePaymentErrorView(string message = constants.NotAuthorizedMessage)
        {
            emailHelper.RunAsync("redirect request came", "Redirect REquest", EmailType.LogExceptionEmail, "");
            return RedirectToAction("Index", "MakePayment", new { message = message + Environments.GetUserTrackerId });
        }

        /// <summary>
        /// Joins the values with ", ", so ("Pay", "Index") is logged as "Pay, Index" and tagged
        /// with the tracker id.
        /// </summary>
        protected void LogData(params string[] input)
        {
            Logger.LogData(string.Join(", ", input), Environments.GetUserTrackerId);
        }

        /// <summary>
        /// T is either a single object with a BoolOrderStatus property or an array whose items
        /// include at least one such object. A false status selects the failure template and the
        /// text "Failed"; a true status keeps "success" and "Successfully".
        /// </summary>
        protected void SendEmailToUser<T>(string emailAddress, SendEmailType sendEmailType, T outData1, string subject = "Payment Gateway Response from BRADETEC")
        {
            var outData = string.Empty;
            var successOrFailure = "success";
            var successOrFailureMessage = "Successfully";
            PropertyInfo propInfo = null;
            bool status = true;
            // Only a type whose base type is named Array is treated as several items.
            var isEnumerable = typeof(T).BaseType.Name == "Array";
            object checkObj = null;
            Dictionary<string, object> dictionaryOut = null;
            if (isEnumerable)
            {
                var outDatas = outData1 as IList<object>;
                // The status comes from the first item that exposes BoolOrderStatus.
                var filteredObj = outDatas.Where(x => x.GetType().GetProperty("BoolOrderStatus") != null).Select(x => x).FirstOrDefault();
                propInfo = filteredObj.GetType().GetProperty("BoolOrderStatus");
                status = Convert.ToBoolean(propInfo.GetValue(filteredObj));
                var datas = new List<IDictionary<string, object>>();
                foreach (var item in outDatas)
                {
                    datas.Add(item.ToDictionary());
                }
                // The properties of all items are merged into one dictionary keyed by property
                // name. ToDictionaryEx decides which value is kept when two items share a name.
                dictionaryOut = datas.SelectMany(x => x).ToDictionaryEx(x => x.Key, x => x.Value);
            }
            else
            {
                propInfo = typeof(T).GetProperty("BoolOrderStatus");
                status = Convert.ToBoolean(propInfo.GetValue(outData1));
                checkObj = outData1;
            }

            if (outData1 != null && (propInfo != null && !status))
            {
                successOrFailure = "failure";
                successOrFailureMessage = "Failed";
            }


            var httpClient = default(HttpClient);
            var surl = string.Empty;
            try
            {
                httpClient = new HttpClient();

                // Merchant redirect emails use the merchant receipt template, and any other type
                // falls back to the normal one. For example, a failed normal redirect fetches
                // EmailTemplate/transaction_reciept_failure_model.html.
                switch (sendEmailType)
                {
                    case SendEmailType.MerchantRedirectEmail:
                        surl = $"{Environments.EmailTemplateUrl}/EmailTemplate/merchant_transaction_reciept_{successOrFailure}_model.html";
                        break;
                    case SendEmailType.NormalRedirectEmail:
                    default:
                        surl = $"{Environments.EmailTemplateUrl}/EmailTemplate/transaction_reciept_{successOrFailure}_model.html";
                        break;
                }

                // Blocks until the template has downloaded. The finally block disposes the client
                // whether fetching or filling succeeds or throws.
                var template = httpClient.GetStringAsync(surl).Result;
                if (isEnumerable)
                {
                    // dictionaryOut is typed as Dictionary, so this call binds to the Dictionary
                    // overload, which substitutes its entries directly.
                    outData = ReflectionReplace<IDictionary<string, object>>(template, dictionaryOut);
                }
                else
                {
                    // With T as object, the entries produced by the object's ToDictionary fill the
                    // placeholders.
                    outData = ReflectionReplace<object>(template, checkObj);
                }
            }
            finally
            {
                httpClient?.Dispose();
            }
            // $statusMessage$ is filled after the data placeholders, with either "Successfully" or
            // "Failed".
            outData = outData.Replace("$statusMessage$", successOrFailureMessage);
            if (outData != string.Empty)
            {
                try
                {
                    emailHelper.PGResponseSendMail(subject, emailAddress, null, null, outData);
                }
                catch (Exception ex)
                {
                    // A failure to send is reported over WhatsApp, with the subject and the
                    // exception messages, instead of being rethrown.
                    whatsAppHelper.TriggerWhatsApp($"{subject}>>{ex.GetExceptionMessages()}");
                }
            }
        }

        /// <summary>
        /// Replaces each $Key$ token with its value. When obj is a T, its ToDictionary entries
        /// supply the values; otherwise its public properties are read by reflection. For example,
        /// an Amount of 150 turns "$Amount$" into "150".
        /// </summary>
        private string ReflectionReplace<T>(string template, object obj)
        {
            var isMerchantObj = obj is T;
            if (isMerchantObj || typeof(T).Name == "Object")
            {
                IDictionary<string, object> valuePairs = isMerchantObj ? obj.ToDictionary() : null;

                foreach (var prop in valuePairs)
                {
                    template = Replace($"${prop.Key}$", prop.Value, template);
                }
            }
            else
            {
                var type = obj.GetType();
                var props = type.GetProperties();
                foreach (var prop in props)
                {
                    template = Replace($"${prop.Name}$", prop.GetValue(obj), template);
                }
            }
            return template;
        }
        /// <summary>
        /// When the dictionary is a T, each entry's key names a token. Otherwise the public
        /// properties of the dictionary object itself are read.
        /// </summary>
        private string ReflectionReplace<T>(string template, Dictionary<string, object> obj)
        {
            var isMerchantObj = obj is T;
            if (isMerchantObj)
            {
                foreach (var prop in obj)
                {
                    template = Replace($"${prop.Key}$", prop.Value, template);
                }
            }
            else
            {
                var type = obj.GetType();
                var props = type.GetProperties();
                foreach (var prop in props)
                {
                    template = Replace($"${prop.Name}$", prop.GetValue(obj), template);
                }
            }
            return template;
        }
        /// <summary>
        /// A null value becomes empty text, so its token is removed rather than left in the output.
        /// Every occurrence of the key is replaced.
        /// </summary>
        private string Replace(object key, object value, string template)
        {
            if (value == null)
                value = "";
            template = template.Replace(key.ToString(), value.ToString());
            return template;
        }
    }
}
