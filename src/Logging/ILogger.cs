using System;

namespace Milarex.Libraries.Logging
{
    /// <summary>
    /// Receives the messages that a library logs.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a critical error.
        /// </summary>
        /// <param name="exception">The exception that caused the error.</param>
        /// <param name="message">A description of the error.</param>
        void Critical(Exception exception, string message);
    }
}
