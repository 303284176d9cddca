/*
 * Helpers that read a NameValueCollection, such as a posted form, as sanitized single values, as a
 * dictionary or as JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Shared.Extensions
{
    public static class NameValueCollectionExtension
    {
        public static string GetSanitizedValue(this NameValueCollection collection, string key)
        {
            // A missing key gives null, which stays null after sanitizing.
            return collection[key].GetSanitizedValue();
        }

        public static string ToJson(this NameValueCollection collection)
        {
            return JsonConvert.SerializeObject(collection.ToDictionary());
        }

        public static Dictionary<string, string> ToDictionary(this NameValueCollection collection)
        {
            // Null keys are dropped because a Dictionary cannot hold them. A key posted twice
            // arrives as one key whose value is the comma-joined values, e.g. "1,2".
            return collection.AllKeys.Where(key => key != null).Distinct().ToDictionary(key => key, key => collection[key]);
        }
    }
}
