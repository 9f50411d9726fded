using System;
using System.Diagnostics;

namespace torneTec.SessionManagerGUI.Logging
{
    /// <summary>
    ///  Writes the Session Manager GUI's log messages through System.Diagnostics.Trace.
    /// </summary>
    public static class TraceLogger
    {
        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// Logs an error message with the exception that caused it.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public static void LogExceptionAsError(string message, Exception exception)
        {
            // The exception goes through its ToString, so the entry carries its type, message and
            // stack trace; a null exception leaves the message followed by a space.
            LogError(string.Format("{0} {1}", message, exception));
        }
    }
}
