/*
 * Reduces a set of elapsed times to count, minimum, median and 95th percentile. Create validates
 * and sorts a copy of the input, so the caller's array keeps its order, and the private
 * constructor only stores the computed values.
 */
using System;

namespace HarmonicOscillator.Core.Performance
{
    public sealed class SimulationTimingStatistics
    {
        public int MeasuredRunCount { get; private set; }
        public double MinimumMilliseconds { get; private set; }
        public double MedianMilliseconds { get; private set; }
        public double Percentile95Milliseconds { get; private set; }

        private SimulationTimingStatistics(
            int measuredRunCount,
            double minimumMilliseconds,
            double medianMilliseconds,
            double percentile95Milliseconds)
        {
            MeasuredRunCount = measuredRunCount;
            MinimumMilliseconds = minimumMilliseconds;
            MedianMilliseconds = medianMilliseconds;
            Percentile95Milliseconds = percentile95Milliseconds;
        }

        public static SimulationTimingStatistics Create(double[] elapsedMilliseconds)
        {
            if (elapsedMilliseconds == null)
                throw new ArgumentNullException("elapsedMilliseconds");

            if (elapsedMilliseconds.Length == 0)
                throw new ArgumentException("At least one elapsed-time measurement is required.", "elapsedMilliseconds");

            var values = new double[elapsedMilliseconds.Length];

            for (int i = 0; i < elapsedMilliseconds.Length; i++)
            {
                double value = elapsedMilliseconds[i];

                if (double.IsNaN(value) || double.IsInfinity(value) || value < 0.0)
                    throw new ArgumentOutOfRangeException("elapsedMilliseconds", "Elapsed times must be finite and non-negative.");

                values[i] = value;
            }

            Array.Sort(values);

            int middle = values.Length / 2;
            // An odd count takes the middle value; an even count averages the two middle ones, so
            // four sorted values give the mean of indexes 1 and 2.
            double median = values.Length % 2 == 0
                ? 0.5 * (values[middle - 1] + values[middle])
                : values[middle];

            // Nearest-rank percentile at index ceil(0.95 n) - 1. With five runs, 0.95 * 5 is 4.75,
            // its ceiling is 5 and the index is 4, so the 95th percentile equals the maximum.
            int percentile95Index = Math.Max(
                0,
                (int)Math.Ceiling(0.95 * values.Length) - 1);

            return new SimulationTimingStatistics(
                values.Length,
                values[0],
                median,
                values[percentile95Index]);
        }
    }
}
