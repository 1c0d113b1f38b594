/*
 * Each message is built with string.Format and labelled with the category priority/source, such as
 * "Essential/All"; the enums only form that label, and nothing is filtered by them.
 */
using System.Diagnostics;

namespace Microsoft.Cryptography.Diagnostics
{
    /// <summary>
    /// Writes the library's log messages to System.Diagnostics.Trace.
    /// </summary>
    public static class LogProvider
    {
        public enum LogPriorities
        {
            Essential,
            Detailed,
            Debug
        }

        public enum LogSources
        {
            All,
            Test
        }

        public static void LogMessage(LogPriorities priority, LogSources source, string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args), priority + "/" + source);
        }
    }
}
