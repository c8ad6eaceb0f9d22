using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// The app's log: events and exceptions, tagged with the caller and the currently selected hub and appliance,
    /// written to the debug output.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Id of the hub the user is looking at; added to every entry.
        /// </summary>
        public static string CurrentSelectedHubId { get; set; }

        /// <summary>
        /// Id of the appliance the user is looking at; added to every entry.
        /// </summary>
        public static string CurrentSelectedApplianceId { get; set; }

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="message">What happened.</param>
        /// <param name="caller">The object that logs (its type is logged) or a method / place name.</param>
        /// <param name="type">The type name of the caller, or extra detail.</param>
        public static void LogEvent(string message, object caller = null, string type = null,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write("EVENT", message, caller, type, memberName, sourceLineNumber);
        }

        /// <summary>
        /// Logs an exception with its stack trace (and its inner exceptions).
        /// </summary>
        /// <param name="exception">The exception caught.</param>
        /// <param name="caller">The object that logs (its type is logged) or a method / place name.</param>
        /// <param name="type">The type name of the caller, or extra detail (e.g. a hub id).</param>
        public static void LogException(this Exception exception, object caller = null, string type = null,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Write("EXCEPTION", exception?.ToString() ?? "(null exception)", caller, type, memberName, sourceLineNumber);
        }

        private static void Write(string kind, string message, object caller, string type, string memberName, int line)
        {
            string source = caller switch
            {
                null => string.Empty,
                string text => text,
                _ => caller.GetType().FullName
            };
            string where = string.Join(" ", new[] { source, type, string.IsNullOrEmpty(memberName) ? null : $"{memberName}:{line}" }
                .Where(s => !string.IsNullOrEmpty(s)));
            Debug.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {kind} [{where}] hub={CurrentSelectedHubId} appliance={CurrentSelectedApplianceId}: {message}");
        }
    }
}
