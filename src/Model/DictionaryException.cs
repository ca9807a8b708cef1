/*
 * Exception type that carries a message and an inner exception, and is marked serializable.
 */
using System;

namespace SingleComponentEditor.Model
{
    [Serializable()]
    public class DictionaryException : Exception
    {
        public DictionaryException(string message, Exception innerException) : base(message, innerException)
        {}
    }
}
