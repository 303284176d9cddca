/*
 * Builds a payment's Initiate link from hostname and the two ids and posts it as JSON to the
 * configured service. It returns the parsed reply, or null after logging if anything fails.
 */
using Newtonsoft.Json;
using Shared.Models.Google.Shortner;
using System;
using System.Net.Http;
using System.Text;

namespace Shared.Helper
{
    public interface IShortUrl
    {
        string hostname { get; set; }
        UrlShortnerResponse GenerateShortLink(object profileId, object transactionId);
    }

    /// <summary>
    /// Asks the URL-shortening service named by appSettings "ShortUrlService" for a short form of a payment's status link.
    /// </summary>
    public class ShortURL : IShortUrl
    {
        public string hostname { get; set; }

        public UrlShortnerResponse GenerateShortLink(object profileId, object transactionId)
        {
            var longUrl = $"https://{hostname}/MakePayment/Initiate/{profileId}/{transactionId}";
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The anonymous object serializes as {"longUrl":"..."}.
                    var body = new StringContent(JsonConvert.SerializeObject(new { longUrl }), Encoding.UTF8, "application/json");
                    // .Result blocks the calling thread. A 10-second timeout, an empty
                    // ShortUrlService setting or a non-success status all throw and end in the
                    // catch.
                    var response = client.PostAsync(Environments.ReadAppSettings("ShortUrlService", ""), body).Result;
                    response.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<UrlShortnerResponse>(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("ShortURL->GenerateShortLink " + longUrl, exception);
                return null;
            }
        }
    }
}
