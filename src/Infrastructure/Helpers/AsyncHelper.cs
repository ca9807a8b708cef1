using System;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class AsyncHelper
    {
        // Runs the task on the thread pool and waits for it, so that a caller on the UI thread cannot deadlock
        // on a continuation posted back to its own synchronization context.
        public static void RunSync(Func<Task> task)
        {
            // GetResult rethrows the task's exception itself instead of wrapping it in
            // AggregateException.
            Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
