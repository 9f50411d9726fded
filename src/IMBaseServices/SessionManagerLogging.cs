using System;
using System.Diagnostics;

namespace torneTec.SessionManager
{
    /// <summary>
    ///  Writes the Session Manager's log entries through System.Diagnostics.Trace.
    /// </summary>
    public static class SessionManagerLogging
    {
        /// <summary>
        /// Writes an error log entry.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteErrorLogEntry(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// Writes a log entry for an exception.
        /// </summary>
        /// <param name="source">The type where the exception was caught.</param>
        /// <param name="isError">True to log as error, false to log as warning.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public static void WriteExceptionLogEntry(Type source, bool isError, string message, Exception exception)
        {
            // A null method name gives an entry such as "Worker.: failed " followed by the
            // exception.
            WriteExceptionLogEntry(source, isError, message, exception, null);
        }

        /// <summary>
        /// Writes a log entry for an exception.
        /// </summary>
        /// <param name="source">The type where the exception was caught.</param>
        /// <param name="isError">True to log as error, false to log as warning.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="methodName">The method where the exception was caught.</param>
        public static void WriteExceptionLogEntry(Type source, bool isError, Exception exception, string methodName)
        {
            // A null message leaves two spaces after the colon, as in "Worker.Open:  " followed by
            // the exception.
            WriteExceptionLogEntry(source, isError, null, exception, methodName);
        }

        /// <summary>
        /// Writes a log entry for an exception.
        /// </summary>
        /// <param name="source">The type where the exception was caught.</param>
        /// <param name="isError">True to log as error, false to log as warning.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="methodName">The method where the exception was caught.</param>
        public static void WriteExceptionLogEntry(Type source, bool isError, string message, Exception exception,
            string methodName)
        {
            // Only the short type name is used, so types of the same name in different namespaces
            // log alike; a null source throws here. Example: typeof(Worker), "Open", "failed"
            // gives "Worker.Open: failed " plus the exception text.
            string entry = string.Format("{0}.{1}: {2} {3}", source.Name, methodName, message, exception);
            // There is no information level; a non-error entry is always written as a warning.
            if (isError)
            {
                Trace.TraceError(entry);
            }
            else
            {
                Trace.TraceWarning(entry);
            }
        }
    }
}
