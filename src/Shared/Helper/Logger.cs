/*
 * Static wrappers around one shared log4net logger. Until monitoringLogger is assigned, every call
 * is dropped silently by the null checks.
 */
using log4net;

namespace Shared.Helper
{
    public class Logger
    {
        public static ILog monitoringLogger;

        public static void Info(string message)
        {
            monitoringLogger?.Info(message);
        }

        public static void Error(string message)
        {
            monitoringLogger?.Error(message);
        }

        public static void Error(string message, System.Exception exception)
        {
            monitoringLogger?.Error(message, exception);
        }

        public static void LogData(params string[] input)
        {
            // Joins its parts with spaces and logs them at Info, e.g. ("Paid", "42") becomes "Paid
            // 42".
            Info(string.Join(" ", input));
        }
    }
}
