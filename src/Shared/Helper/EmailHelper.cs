/*
 * Sends mail through three entry points that all end in Send. RunAsync queues an HTML-encoded
 * message on the thread pool, PGResponseSendMail passes its arguments straight through, and
 * SendMailWithBuildingBody renders objects as tables for the admin address. Send builds an HTML
 * MailMessage from the configured From address and copies delivery settings onto the client
 * itself. A failure there is logged and returned as false, never thrown.
 */
using Shared.Models.Enum;
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Shared.Helper
{
    public interface IEmailHelper
    {
        void RunAsync(string message, string subject, EmailType emailType, string to = "");
        bool PGResponseSendMail(string subject, string to, string cc, string bcc, string htmlBody);
        bool SendMailWithBuildingBody(string subject, object[] objects);
    }

    /// <summary>
    /// Sends mail through SmtpClient as Web.config's system.net/mailSettings sets it (Mono's SmtpClient reads only the host from there);
    /// a relative pickup folder is taken under the site's folder.
    /// </summary>
    public class EmailHelper : IEmailHelper
    {
        /// <summary>
        /// Falls back to the smtp section's From address when appSettings has no AdminEmail.
        /// </summary>
        private static string AdminAddress => Environments.ReadAppSettings("AdminEmail", Settings.From);

        private static SmtpSection Settings => (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");

        public void RunAsync(string message, string subject, EmailType emailType, string to = "")
        {
            // A null or empty recipient sends to the admin address.
            var address = string.IsNullOrEmpty(to) ? AdminAddress : to;
            // The task is not awaited, so the caller never learns whether the mail went out. The
            // subject is prefixed with the type name, e.g. "EXCEPTION: Timeout".
            Task.Run(() => Send($"{emailType}: {subject}", address, null, null, HttpUtility.HtmlEncode(message)));
        }

        public bool PGResponseSendMail(string subject, string to, string cc, string bcc, string htmlBody)
        {
            return Send(subject, to, cc, bcc, htmlBody);
        }

        public bool SendMailWithBuildingBody(string subject, object[] objects)
        {
            var body = new StringBuilder();
            // A null array is treated as empty and null items are skipped, so the mail can go out
            // with an empty body.
            foreach (var item in objects ?? new object[0])
            {
                if (item == null)
                {
                    continue;
                }
                body.Append("<h3>").Append(item.GetType().Name).Append("</h3><table>");
                foreach (var property in item.GetType().GetProperties())
                {
                    var value = property.GetValue(item);
                    // Strings are IEnumerable too, so they are excluded here. Other collections
                    // become JSON, e.g. a List<int> of 1 and 2 shows as [1,2], and a null value
                    // becomes "".
                    var text = value is IEnumerable && !(value is string) ? Newtonsoft.Json.JsonConvert.SerializeObject(value) : Convert.ToString(value);
                    // Values are HTML-encoded; property and type names are written as they are.
                    body.Append("<tr><td>").Append(property.Name).Append("</td><td>").Append(HttpUtility.HtmlEncode(text)).Append("</td></tr>");
                }
                body.Append("</table>");
            }
            return Send(subject, AdminAddress, null, null, body.ToString());
        }

        private static bool Send(string subject, string to, string cc, string bcc, string htmlBody)
        {
            try
            {
                // A null or empty recipient makes the MailMessage constructor throw, which the
                // catch below turns into false.
                using (var message = new MailMessage(Settings.From, to, subject, htmlBody) { IsBodyHtml = true })
                using (var client = new SmtpClient())
                {
                    if (!string.IsNullOrEmpty(cc)) message.CC.Add(cc);
                    if (!string.IsNullOrEmpty(bcc)) message.Bcc.Add(bcc);
                    // Delivery method and pickup folder are set by hand, because the class summary
                    // notes that Mono's SmtpClient reads only the host from config.
                    client.DeliveryMethod = Settings.DeliveryMethod;
                    if (client.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        // Path.Combine returns an absolute second path unchanged, so only a
                        // relative pickup folder lands under the site's base directory.
                        client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                        // Creating a folder that already exists does nothing, so this is harmless
                        // on every send.
                        Directory.CreateDirectory(client.PickupDirectoryLocation);
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("EmailHelper->Send " + subject + " to " + to, exception);
                return false;
            }
        }
    }
}
