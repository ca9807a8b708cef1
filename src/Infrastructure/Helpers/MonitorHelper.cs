/*
 * Records feature usage and timings as Info lines in the host log.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class MonitorHelper
    {
        /// <summary>
        /// A new logger is created on every access.
        /// </summary>
        private static ILogger Log => GlobalVars.Client.GetClientAPI().GetLogManager().CreateLogger(nameof(SingleComponentEditor));

        public static void TrackFeature(string group, string feature)
        {
            Log.Info($"Feature {group}.{feature}");
        }

        public static void TrackFeatureBoolean(string group, string feature, bool value)
        {
            Log.Info($"Feature {group}.{feature}={value}");
        }

        public static void TrackFeatureValue(string group, string feature, int value)
        {
            Log.Info($"Feature {group}.{feature}={value}");
        }

        /// <summary>
        /// Returns a Benchmark that is already running and writes its line when the caller disposes
        /// it. Details join the action name only when isDetailed is true, so Save with details fast
        /// logs as "Save (fast)" or as plain "Save".
        /// </summary>
        public static Benchmark TrackPerformance(string action, string details = null, bool isDetailed = false)
        {
            var benchmark = new Benchmark(isDetailed ? $"{action} ({details})" : action, Log);
            benchmark.Start();
            return benchmark;
        }
    }
}
