/*
 * Defines an exception type that adds nothing to Exception beyond a message and an optional
 * wrapped cause.
 */
namespace SingleComponentEditor.Model.Releaser
{
    using System;

    /// <summary>
    /// ClientException
    /// </summary>
    public class ClientException : Exception
    {
        public ClientException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes the causing exception to the base class, so callers can still read it through
        /// InnerException.
        /// </summary>
        public ClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
