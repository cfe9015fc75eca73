using System;

namespace Milarex.Libraries.Logging
{
    /// <summary>
    /// A logger that drops everything it is given, for use when the caller provides none.
    /// </summary>
    public class NullLogger : ILogger
    {
        /// <summary>
        /// Drops the error.
        /// </summary>
        /// <param name="exception">The exception that caused the error.</param>
        /// <param name="message">A description of the error.</param>
        public void Critical(Exception exception, string message)
        {
        }
    }
}
