/*
 * Times a named action and writes one log line when disposed, so it fits a using block. Start and
 * Stop may be called in between, and CancelAction makes the line say cancelled instead of the
 * milliseconds.
 */
using System;
using System.Diagnostics;
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public sealed class Benchmark : IDisposable
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly string action;
        private readonly ILogger log;
        private bool isCancelled;

        public Benchmark(string action, ILogger log)
        {
            this.action = action;
            this.log = log;
        }

        public int Elapsed => (int)stopwatch.ElapsedMilliseconds;

        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        public void CancelAction()
        {
            isCancelled = true;
        }

        public void Dispose()
        {
            // Stopping here freezes the time even if Stop was never called.
            stopwatch.Stop();
            log.Info($"Performance {action}: {(isCancelled ? "cancelled" : Elapsed + " ms")}");
        }
    }
}
