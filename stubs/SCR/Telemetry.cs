// Stand-in for the host's SCR.Utils.Telemetry: TimeTracker measures a block; the stand-in reports nowhere.
using System;
using System.Diagnostics;

namespace SCR.Utils.Telemetry
{
    public sealed class TimeTracker : IDisposable
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly string name;

        private TimeTracker(string name)
        {
            this.name = name;
        }

        public static TimeTracker For(string name) => new TimeTracker(name);

        public void Dispose()
        {
            stopwatch.Stop();
            Trace.WriteLine($"{name}: {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
