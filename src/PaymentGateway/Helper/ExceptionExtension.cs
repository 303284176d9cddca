/*
 * Renders an exception as text for logs. It writes the type's full name, then one line per public
 * property sorted by name, then recurses into the inner exception one indent level deeper. Each
 * level's property lines share that deeper level.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace PaymentGateway.Helper
{
    public static class ExceptionExtension
    {
        /// <summary>
        /// The exception's type and public properties, its inner exceptions indented below it, laid out by ExceptionOptions.
        /// </summary>
        public static string ToDetailedString(this Exception exception)
        {
            return ToDetailedString(exception, ExceptionOptions.Default);
        }

        public static string ToDetailedString(this Exception exception, ExceptionOptions options)
        {
            var text = new StringBuilder();
            text.AppendLine(options.Indent + exception.GetType().FullName);
            // The options for the next level are built once and serve both this exception's
            // property lines and the recursive call for its inner exception.
            var inner = new ExceptionOptions(options, options.CurrentIndentLevel + 1);
            // Sorting by name keeps the line order the same from run to run for one exception
            // type.
            foreach (var property in exception.GetType().GetProperties().OrderBy(p => p.Name))
            {
                var value = property.GetValue(exception, null);
                // && binds tighter than ||. So a property is skipped when it is null with
                // OmitNullProperties set, when it is InnerException (printed by the recursion
                // below), or when it is an empty dictionary such as an unused Data.
                if (value == null && options.OmitNullProperties || property.Name == nameof(Exception.InnerException) || value is IDictionary data && data.Count == 0)
                {
                    continue;
                }
                text.AppendLine($"{inner.Indent}{property.Name} = {value}");
            }
            if (exception.InnerException != null)
            {
                text.Append(exception.InnerException.ToDetailedString(inner));
            }
            return text.ToString();
        }
    }
}
