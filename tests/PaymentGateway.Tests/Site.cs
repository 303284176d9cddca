/*
 * Drives the running site through a cookie-keeping HttpClient that does not follow redirects, and
 * reads its MariaDB rows, Redis counter and App_Data files directly. A test usually builds a form
 * with PayForm or PayStoredRequest, lets GatewayRequest decrypt what the site would send to the
 * gateway, and hands that to Callback to fake the gateway's reply. Tests share these stores, so
 * parallel runs are turned off.
 */
using CCA.Util;
using MySqlConnector;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaymentGateway.Tests
{
    public class Page
    {
        public int Status;
        public string Body;
        public string Location;
    }

    /// <summary>
    /// (System.Web's HttpUtility is not used here: under Mono it swaps the test's App.config for a web configuration.)
    /// The site as ./run.sh serves it (http://localhost:8080), its MariaDB database and its Redis cache.
    /// Each test starts with a new browser and no bad requests counted against this machine's address.
    /// </summary>
    public abstract class Site
    {
        /// <summary>
        /// GatewayRequest decrypts with this key and Callback encrypts with it, so it has to be the
        /// key the site itself uses.
        /// </summary>
        public const string WorkingKey = "0123456789ABCDEF0123456789ABCDEF";
        public const string MerchantId = "6f1c2b7e-3d4a-4c5b-8e9f-0a1b2c3d4e5f";
        public const string DealerId = "d5a1e3c2-4b6f-4e8a-9c0d-1f2e3a4b5c6d";
        private const string Database = "Server=127.0.0.1;Port=3306;Database=PaymentGateway;User ID=pg;Password=pg";
        private static readonly ConnectionMultiplexer redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");
        protected readonly HttpClient browser;

        protected Site()
        {
            // Clears the bad-request counter first, so a ban left by an earlier test cannot
            // redirect this one.
            ResetBadRequests();
            // Redirects stay unfollowed so tests can assert on Location, and each instance's own
            // cookie jar keeps its session and anti-forgery cookie from other tests.
            browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://localhost:8080") };
        }

        /// <summary>
        /// GuardTests shows that deleting this one key lifts a ban even while X-Forwarded-For names
        /// another address.
        /// </summary>
        protected static void ResetBadRequests() => redis.GetDatabase().KeyDelete("127.0.0.1");

        protected Page Get(string path) => Read(browser.GetAsync(path).Result);

        protected Page Post(string path, IDictionary<string, string> form, string referer = "https://test.ccavenue.com/")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(form) };
            // A null referer leaves the header out altogether.
            if (referer != null) request.Headers.Referrer = new Uri(referer);
            return Read(browser.SendAsync(request).Result);
        }

        /// <summary>
        /// OriginalString keeps a relative Location such as /ErrorHandler/UnAuthorized exactly as
        /// the site sent it.
        /// </summary>
        private static Page Read(HttpResponseMessage response) => new Page
        {
            Status = (int)response.StatusCode,
            Body = response.Content.ReadAsStringAsync().Result,
            Location = response.Headers.Location?.OriginalString
        };

        /// <summary>
        /// Matches only input tags with type="hidden"; a name that appears twice makes ToDictionary
        /// throw.
        /// </summary>
        protected static Dictionary<string, string> HiddenInputs(string html) =>
            Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                .ToDictionary(tag => Attribute(tag.Value, "name"), tag => WebUtility.HtmlDecode(Attribute(tag.Value, "value")));

        /// <summary>
        /// Needs a space before the attribute and double quotes; with no match the result is an
        /// empty string.
        /// </summary>
        private static string Attribute(string tag, string name) => Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>The merchant's pay page filled in as a customer would, with the changes given.</summary>
        protected Dictionary<string, string> PayForm(string email, params string[] changes)
        {
            // A fresh GET on each call, so every form carries the hidden fields and token the page
            // just issued.
            var form = HiddenInputs(Get("/pay/demo").Body);
            form["FirstName"] = "Asha";
            form["LastName"] = "Rao";
            form["EmailAddress"] = email;
            form["MobileNumber"] = "9000000003";
            form["Amount"] = "150.00";
            form["AgreeCheckBox"] = "true";
            return Change(form, changes);
        }

        /// <summary>
        /// A change "key=value" sets or adds, a bare "key" removes; splitting stops at the first
        /// '=', so "a=b=c" sets a to "b=c".
        /// </summary>
        protected static Dictionary<string, string> Change(Dictionary<string, string> form, string[] changes)
        {
            foreach (var change in changes)
            {
                var parts = change.Split(new[] { '=' }, 2);
                if (parts.Length == 1) form.Remove(parts[0]); else form[parts[0]] = parts[1];
            }
            return form;
        }

        /// <summary>The fields of the request that the page posts to the gateway by itself.</summary>
        protected static Dictionary<string, string> GatewayRequest(Page page)
        {
            Assert.Equal(200, page.Status);
            var fields = HiddenInputs(page.Body);
            Assert.Equal("AVDEMO00TEST00", fields["access_code"]);
            var plain = new CCACrypto().Decrypt(fields["encRequest"], WorkingKey);
            // Pairs are joined by '&' with empty segments skipped, cut at their first '=', and
            // their values URL-decoded.
            return plain.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => WebUtility.UrlDecode(f[1]));
        }

        /// <summary>Opens a stored request's payment page, agrees and pays: the request sent to the gateway.</summary>
        protected Dictionary<string, string> PayStoredRequest((Guid profile, Guid request) ids)
        {
            var form = HiddenInputs(Get($"/MakePayment/Initiate/{ids.profile}/{ids.request}").Body);
            form["AgreeCheckBox"] = "true";
            return GatewayRequest(Post("/MakePayment/Create", form));
        }

        /// <summary>The gateway's callback for a request, with the changes given to what the gateway answers.</summary>
        protected Page Callback(Dictionary<string, string> request, string orderStatus, string orderNo = null, string referer = "https://test.ccavenue.com/", params string[] changes)
        {
            // Echoes order_id, amount and each merchant_param field, then adds fixed gateway
            // fields; changes are applied last, so they can override any of these.
            var answer = request.Where(f => f.Key == "order_id" || f.Key == "amount" || f.Key.StartsWith("merchant_param")).ToDictionary(f => f.Key, f => f.Value);
            answer["order_status"] = orderStatus;
            answer["tracking_id"] = "110012345";
            answer["bank_ref_no"] = "BR42";
            answer["payment_mode"] = "Net Banking";
            answer["billing_name"] = "Asha Rao";
            answer["trans_date"] = "18/12/2026 10:00:00";
            Change(answer, changes);
            var encResp = new CCACrypto().Encrypt(string.Join("&", answer.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), WorkingKey);
            // orderNo defaults to the request's order_id; passing another value makes the two
            // disagree.
            return Post("/PaymentResponse/Index", new Dictionary<string, string> { ["encResp"] = encResp, ["orderNo"] = orderNo ?? request["order_id"] }, referer);
        }

        protected static T Scalar<T>(string sql, object values)
        {
            // A new connection per call; NewPaymentRequest runs its INSERT through here too,
            // ignoring the result.
            using (var connection = new MySqlConnection(Database))
            {
                return Dapper.SqlMapper.ExecuteScalar<T>(connection, sql, values);
            }
        }

        /// <summary>A new pending payment request for a customer, paid through PayVia.CommunityToCustomer.</summary>
        protected static (Guid profile, Guid request) NewPaymentRequest(int paymentStatus = 0)
        {
            // Fresh GUIDs keep each test's row apart, and the dealer is random as well.
            var ids = (profile: Guid.NewGuid(), request: Guid.NewGuid());
            Scalar<int>("INSERT INTO TransactionRequest (Id, ProfileId, Dealer, Amount, PaymentStatus, PayVia, FirstName, LastName, EmailAddress) " +
                "VALUES (@request, @profile, @dealer, 250.00, @paymentStatus, 1, 'Ravi', 'Kumar', 'ravi@example.com')",
                new { request = ids.request.ToString(), profile = ids.profile.ToString(), dealer = Guid.NewGuid().ToString(), paymentStatus });
            return ids;
        }

        private static string SiteFile(string path)
        {
            // Walks up from the test binaries until a folder holds PaymentGateway.sln; TrimEnd
            // matters because BaseDirectory ends in '/', and GetDirectoryName of "a/b/" returns
            // "a/b", which would never climb.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PaymentGateway.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            return Path.Combine(root, "src/PaymentGateway/App_Data", path);
        }

        /// <summary>The site's log so far.</summary>
        protected static string SiteLog()
        {
            // FileShare.ReadWrite lets the file open while the running site still writes to it.
            using (var reader = new StreamReader(new FileStream(SiteFile("Logs/pg.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The mails in the site's pickup folder addressed to the given address.</summary>
        protected static List<string> MailsTo(string address)
        {
            var folder = SiteFile("Mail");
            // A missing Mail folder gives an empty list; otherwise each file is read and kept if
            // it contains "To: " followed by the address.
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(File.ReadAllText).Where(mail => mail.Contains("To: " + address)).ToList()
                : new List<string>();
        }
    }
}
