// Stand-in for the AntiXSS library's Sanitizer (not served on NuGet): hands on to HtmlSanitizer, allowing no markup at all.
using Ganss.Xss;

namespace Microsoft.Security.Application
{
    public static class Sanitizer
    {
        private static readonly HtmlSanitizer sanitizer = CreateSanitizer();

        public static string GetSafeHtmlFragment(string input)
        {
            return input == null ? null : sanitizer.Sanitize(input);
        }

        private static HtmlSanitizer CreateSanitizer()
        {
            var result = new HtmlSanitizer();
            result.AllowedTags.Clear();
            result.KeepChildNodes = true;
            return result;
        }
    }
}
