using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    internal static class TaskHelper
    {
        /// <summary>
        /// Executes background task which is executed for side effects and doesn't return anything. 
        /// </summary>
        /// <param name="doWork">Background task</param>
        /// <param name="continueOnCapturedContext">Should continuation be run on main thread?</param>
        public static async void FireAndForget(Task doWork, bool continueOnCapturedContext = true)
        {
            // Every failure is caught because an exception escaping an async void method is
            // rethrown on the captured context. Cancellation is dropped silently, and anything
            // else is only traced.
            try
            {
                await doWork.ConfigureAwait(continueOnCapturedContext);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Unhandled exception in FireAndForget: {ex}");
            }
        }
    }
}
