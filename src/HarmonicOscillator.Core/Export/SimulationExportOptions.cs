using System;

namespace HarmonicOscillator.Core.Export
{
    /// <summary>
    /// Identifies how fractional numeric values are formatted in text exports.
    /// </summary>
    public enum SimulationDecimalSeparator
    {
        /// <summary>Use a period, for example <c>0.125</c>.</summary>
        Dot = 0,

        /// <summary>
        /// Use a comma, for example <c>0,125</c>.  Scientific text exports also
        /// select the semicolon as the delimiter because a comma cannot separate
        /// columns without creating ambiguous digit grouping.
        /// </summary>
        Comma = 1
    }

    /// <summary>
    /// Immutable settings for text export generation.  The file-name pattern is
    /// intentionally kept outside this options object; a CSV file does not contain
    /// its own file name.
    /// </summary>
    public sealed class SimulationExportOptions
    {
        public const int MinimumNumericPrecision = 0;
        public const int MaximumNumericPrecision = 15;
        /// <summary>
        /// Six places renders 0.125 as 0.125000 with the dot separator.
        /// </summary>
        public const int DefaultNumericPrecision = 6;

        public SimulationDecimalSeparator DecimalSeparator { get; }
        public int NumericPrecision { get; }

        /// <summary>
        /// Semicolon when the decimal separator is a comma; comma otherwise.
        /// </summary>
        public char CsvDelimiter =>
            DecimalSeparator == SimulationDecimalSeparator.Comma ? ';' : ',';

        /// <summary>
        /// Both values are validated here, so every instance holds a defined separator and an
        /// in-range precision.
        /// </summary>
        public SimulationExportOptions(
            SimulationDecimalSeparator decimalSeparator,
            int numericPrecision)
        {
            // Rejects integer casts outside the enum, for example (SimulationDecimalSeparator)7,
            // which would otherwise fall through to the comma delimiter.
            if (!Enum.IsDefined(typeof(SimulationDecimalSeparator), decimalSeparator))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(decimalSeparator));
            }

            // The range is inclusive, so 0 gives whole numbers and 15 is the largest precision
            // accepted.
            if (numericPrecision < MinimumNumericPrecision ||
                numericPrecision > MaximumNumericPrecision)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(numericPrecision),
                    String.Format(
                        "Numeric precision must be between {0} and {1} decimal places.",
                        MinimumNumericPrecision,
                        MaximumNumericPrecision));
            }

            DecimalSeparator = decimalSeparator;
            NumericPrecision = numericPrecision;
        }

        /// <summary>
        /// Dot separator with six places, which also implies the comma delimiter.
        /// </summary>
        public static SimulationExportOptions CreateDefault()
        {
            return new SimulationExportOptions(
                SimulationDecimalSeparator.Dot,
                DefaultNumericPrecision);
        }
    }
}
