/*
 * Holds the shortUrl field that ShortURL parses from the service's reply.
 */
namespace Shared.Models.Google.Shortner
{
    public class UrlShortnerResponse
    {
        public string shortUrl { get; set; }
    }
}
