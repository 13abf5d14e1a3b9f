using System.Diagnostics;

namespace Norroza
{
    /// <summary>
    /// A static wrapper for logging operations.
    /// </summary>
    public static class LoggingHandler
    {
        #region Public Methods

        /// <summary>
        /// Writes a message with information severity.
        /// </summary>
        /// <param name="message"></param>
        public static void Log (string message)
        {
            // Delegates with Information severity, so callers that do not care about severity
            // share one path with the two-argument overload.
            Log (message, EventSeverity.Information);
        }

        /// <summary>
        /// Writes a message with the given event severity.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        public static void Log (string message, EventSeverity severity)
        {
            // Trace hands the message to the listeners that the calling program configures.
            Trace.WriteLine (message, severity.ToString ());
        }
        #endregion
    }
}
