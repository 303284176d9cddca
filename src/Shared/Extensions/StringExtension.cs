using Microsoft.Security.Application;

namespace Shared.Extensions
{
    public static class StringExtension
    {
        /// <summary>The value without markup or script, trimmed; null stays null.</summary>
        public static string GetSanitizedValue(this string value)
        {
            return value == null ? null : Sanitizer.GetSafeHtmlFragment(value).Trim();
        }
    }
}
