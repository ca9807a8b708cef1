/*
 * Unwraps and flattens exceptions for reporting.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Peels off AggregateException layers, taking the first flattened inner exception, and
        /// TargetInvocationException layers until another type appears. It stops early at a wrapper
        /// with no inner exception. For example, Aggregate(TargetInvocation(IOException)) returns
        /// the IOException.
        /// </summary>
        public static Exception GetFirstRealException(this Exception exception)
        {
            while (exception is AggregateException || exception is TargetInvocationException)
            {
                var inner = exception is AggregateException aggregate ? aggregate.Flatten().InnerExceptions.FirstOrDefault() : exception.InnerException;
                if (inner == null)
                {
                    break;
                }

                exception = inner;
            }

            return exception;
        }

        /// <summary>
        /// Joins messages with newlines: an aggregate gives each flattened inner exception's text,
        /// recursively, and any other exception gives its message followed by its inner chain.
        /// </summary>
        public static string FlattenMessage(this Exception exception)
        {
            if (exception is AggregateException aggregate)
            {
                return string.Join(Environment.NewLine, aggregate.Flatten().InnerExceptions.Select(FlattenMessage));
            }

            return exception.InnerException == null ? exception.Message : exception.Message + Environment.NewLine + exception.InnerException.FlattenMessage();
        }
    }
}
