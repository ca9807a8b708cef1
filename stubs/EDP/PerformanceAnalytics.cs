// Stand-in for the host's EDP.PerformanceAnalytics: the measured value of a feature is traced, not reported anywhere.
using System.Diagnostics;

namespace EDP
{
    public static class PerformanceAnalytics
    {
        public static void TrackFeatureValuePerformance(string feature, int milliseconds)
        {
            Trace.WriteLine($"{feature}: {milliseconds} ms");
        }
    }
}
