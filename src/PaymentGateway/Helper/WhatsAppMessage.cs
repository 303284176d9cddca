/*
 * Sends a text through an HTTP messaging API, URL-encoding the message and adding a configured
 * key. A non-success status emails the reason phrase as an exception, and a thrown error is logged
 * and emailed as info. The call blocks on its Result.
 */
using Shared.Extensions;
using Shared.Helper;

using Shared.Models.Enum;
using System;
using System.Net.Http;
using System.Web;

namespace PaymentGateway.Helper
{
    public class WhatsAppMessage : IWhatsAppMessage
    {
        private readonly IEmailHelper _emailHelper;
        public WhatsAppMessage(IEmailHelper emailHelper)
        {
            _emailHelper = emailHelper;
        }

        public bool TriggerWhatsApp(string message)
        {
            try
            {
                string url = $"https://api.callmebot.com/whatsapp.php?phone=+910000000000&apikey={Environments.WhatsAppURLKey}&text={HttpUtility.UrlEncode(message)}";

                using (var client = new HttpClient())
                {
                    var response = client.GetAsync(url).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        _emailHelper.RunAsync(response.ReasonPhrase, "Whatsapp Message Failed", EmailType.EXCEPTION);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("TriggerWhatsApp", e);
                _emailHelper.RunAsync(e.GetExceptionMessages(), "Whatsapp Message Exception", EmailType.INFO);

            }

            // Returns true whatever happens, so the result does not reflect delivery; failures
            // show only in logs and emails.
            return true;
        }
    }
}
