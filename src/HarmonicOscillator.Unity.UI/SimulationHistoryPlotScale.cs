using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Axis rules of the error plots: position error on a log axis from 1e-6 m up to the range,
    /// energy error on a linear axis from -range to +range, time from 0 to the total time.
    /// </summary>
    public static class SimulationHistoryPlotScale
    {
        /// <summary>
        /// The bottom of the log axis for position error.
        /// </summary>
        public const double MinimumPositionError = 1e-6;

        /// <summary>
        /// The smallest top of the log axis, one decade above its bottom, as the tick labels use.
        /// </summary>
        internal const double MinimumLogRange = MinimumPositionError * 10.0;

        /// <summary>
        /// A metric value as 0 (bottom) to 1 (top) of the metric's axis, clamped.
        /// </summary>
        public static double NormalizeValue(double value, double range, SimulationHistoryMetric metric)
        {
            if (double.IsNaN(range) || double.IsInfinity(range) || range <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(range), "The value range must be finite and greater than zero.");
            }

            double normalized;
            switch (metric)
            {
                case SimulationHistoryMetric.PositionError:
                    double top = Math.Max(range, MinimumLogRange);
                    double clamped = Math.Max(value, MinimumPositionError);
                    normalized = (Math.Log10(clamped) - Math.Log10(MinimumPositionError)) /
                                 (Math.Log10(top) - Math.Log10(MinimumPositionError));
                    break;
                case SimulationHistoryMetric.EnergyErrorPercent:
                    normalized = (value + range) / (2.0 * range);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(metric));
            }

            return Math.Max(0.0, Math.Min(1.0, normalized));
        }

        /// <summary>
        /// The comparison plot's axis, on which all series share one range.
        /// </summary>
        public static double NormalizeComparisonValue(double value, double sharedRange, SimulationHistoryMetric metric)
        {
            return NormalizeValue(value, sharedRange, metric);
        }

        public static double NormalizeTime(double time, double totalTime)
        {
            if (double.IsNaN(totalTime) || double.IsInfinity(totalTime) || totalTime <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTime), "The total time must be finite and greater than zero.");
            }

            return Math.Max(0.0, Math.Min(1.0, time / totalTime));
        }

        /// <summary>
        /// |position error| in metres, or the signed energy error in percent.
        /// </summary>
        public static double GetMetricValue(SimulationSample sample, SimulationHistoryMetric metric)
        {
            switch (metric)
            {
                case SimulationHistoryMetric.PositionError:
                    return Math.Abs(sample.PositionError);
                case SimulationHistoryMetric.EnergyErrorPercent:
                    return sample.EnergyErrorPercent;
                default:
                    throw new ArgumentOutOfRangeException(nameof(metric));
            }
        }

        /// <summary>
        /// The largest finite magnitude over every sample of the results, so all series share one
        /// axis; never 0.
        /// </summary>
        public static double CalculateSharedValueRange(IEnumerable<SimulationResult> results, SimulationHistoryMetric metric)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            double maximum = 0.0;
            foreach (SimulationResult result in results)
            {
                foreach (SimulationSample sample in result.Samples)
                {
                    double magnitude = Math.Abs(GetMetricValue(sample, metric));
                    if (!double.IsInfinity(magnitude) && magnitude > maximum)
                    {
                        maximum = magnitude;
                    }
                }
            }

            return maximum > 0.0 ? maximum : MinimumPositionError;
        }

        /// <summary>
        /// Samples 0 to the current step are visible: at least 1, at most all of them.
        /// </summary>
        public static int CalculateVisibleSampleCount(int currentStepIndex, int sampleCount)
        {
            return Math.Max(1, Math.Min(currentStepIndex + 1, sampleCount));
        }
    }
}
