/*
 * Four exception types for release, part choice, part search and component import failures. Each
 * only hands its message and inner exception to Exception and adds no state of its own.
 */
using System;

namespace SingleComponentEditor.Infrastructure.Exceptions
{
    [Serializable]
    public class ReleaseOperationException : Exception
    {
        /// <summary>
        /// Only this type lets the inner exception be left out; the other three require one in the
        /// call, though null can still be passed.
        /// </summary>
        public ReleaseOperationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class PartChoiceException : Exception
    {
        public PartChoiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class PartSearchException : Exception
    {
        public PartSearchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ComponentImportException : Exception
    {
        public ComponentImportException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
