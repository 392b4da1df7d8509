using System;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Maps a position onto a track that shows -halfRange to +halfRange; positions beyond it are
    /// clamped at the edge.
    /// </summary>
    public static class OscillatorDisplayScale
    {
        /// <summary>
        /// The position as -1 to 1 of the half range, clamped.
        /// </summary>
        public static double NormalizePosition(double position, double halfRange)
        {
            ValidateHalfRange(halfRange);
            return Math.Max(-1.0, Math.Min(1.0, position / halfRange));
        }

        public static bool IsOutsideVisibleRange(double position, double halfRange)
        {
            ValidateHalfRange(halfRange);
            return Math.Abs(position) > halfRange;
        }

        /// <summary>
        /// -halfRange lands on startX, 0 midway and +halfRange on endX.
        /// </summary>
        public static float MapPositionToPixels(double position, double halfRange, float startX, float endX)
        {
            double fraction = 0.5 * (NormalizePosition(position, halfRange) + 1.0);
            return (float)(startX + fraction * (endX - startX));
        }

        private static void ValidateHalfRange(double halfRange)
        {
            if (double.IsNaN(halfRange) || double.IsInfinity(halfRange) || halfRange <= 0.0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(halfRange),
                    "The display half range must be finite and greater than zero.");
            }
        }
    }
}
