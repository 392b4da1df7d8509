using System;
using System.Globalization;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Values and labels of the five grid lines, index 0 at the minimum and 4 at the maximum.
    /// </summary>
    public static class SimulationAxisTicks
    {
        public const int TickCount = 5;

        public static double GetLinearTick(double minimum, double maximum, int tickIndex)
        {
            ValidateTickIndex(tickIndex);
            return minimum + (maximum - minimum) * tickIndex / (TickCount - 1);
        }

        /// <summary>
        /// Evenly spaced in log10 between two positive bounds.
        /// </summary>
        public static double GetLogarithmicTick(double minimum, double maximum, int tickIndex)
        {
            ValidateTickIndex(tickIndex);

            if (!(minimum > 0.0) || !(maximum > 0.0))
            {
                throw new ArgumentOutOfRangeException(nameof(minimum), "Logarithmic bounds must be greater than zero.");
            }

            double logMinimum = Math.Log10(minimum);
            return Math.Pow(10.0, logMinimum + (Math.Log10(maximum) - logMinimum) * tickIndex / (TickCount - 1));
        }

        /// <summary>
        /// Short text: plain decimals from 0.01 to below 10000, scientific notation otherwise,
        /// for example "2.5", "0.06" or "1.2e-5".
        /// </summary>
        public static string FormatTick(double value)
        {
            double magnitude = Math.Abs(value);
            if (magnitude == 0.0 || (magnitude >= 0.01 && magnitude < 10000.0))
            {
                return value.ToString("0.##", CultureInfo.InvariantCulture);
            }

            return value.ToString("0.#e+0", CultureInfo.InvariantCulture);
        }

        private static void ValidateTickIndex(int tickIndex)
        {
            if (tickIndex < 0 || tickIndex >= TickCount)
            {
                throw new ArgumentOutOfRangeException(nameof(tickIndex));
            }
        }
    }
}
