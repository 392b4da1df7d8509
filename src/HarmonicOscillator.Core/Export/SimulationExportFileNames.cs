/*
 * Builds a matching set of export file names from one stem: the sanitized base name, an optional
 * timestamp and an optional sanitized suffix, joined by underscores. Create is the only way to get
 * an instance, and the four names differ only in the ending appended to the stem.
 */
using System;
using System.Globalization;
using System.Text;

namespace HarmonicOscillator.Core.Export
{
    public sealed class SimulationExportFileNames
    {
        /// <summary>
        /// Uses hyphens in the time part because the timestamp is appended without passing through
        /// SanitizePart, and ':' is one of the characters that method treats as unusable.
        /// </summary>
        private const string TimestampFormat = "yyyy-MM-dd_HH-mm-ss";

        public string TimeSeriesFileName { get; private set; }
        public string SummaryFileName { get; private set; }
        public string ConfigurationFileName { get; private set; }
        public string ArchiveFileName { get; private set; }

        private SimulationExportFileNames(
            string timeSeriesFileName,
            string summaryFileName,
            string configurationFileName,
            string archiveFileName)
        {
            TimeSeriesFileName = timeSeriesFileName;
            SummaryFileName = summaryFileName;
            ConfigurationFileName = configurationFileName;
            ArchiveFileName = archiveFileName;
        }

        /// <summary>
        /// The timestamp is ignored unless useTimestamp is set, and it is formatted with the
        /// invariant culture. For example, base name "a/b" with no timestamp and suffix "x?" gives
        /// the stem "a_b_x", and files such as "a_b_x_summary.csv" and "a_b_x.zip".
        /// </summary>
        public static SimulationExportFileNames Create(
            string baseName,
            bool useTimestamp,
            DateTime timestamp,
            string customSuffix = null)
        {
            var builder = new StringBuilder(
                SanitizeRequiredPart(baseName, "baseName"));

            if (useTimestamp)
            {
                builder.Append('_');
                builder.Append(
                    timestamp.ToString(
                        TimestampFormat,
                        CultureInfo.InvariantCulture));
            }

            string sanitizedSuffix = SanitizeOptionalPart(customSuffix);

            if (sanitizedSuffix.Length > 0)
            {
                builder.Append('_');
                builder.Append(sanitizedSuffix);
            }

            string stem = builder.ToString();

            return new SimulationExportFileNames(
                stem + "_timeseries.csv",
                stem + "_summary.csv",
                stem + "_configuration.json",
                stem + ".zip");
        }

        /// <summary>
        /// Throws when the base name is null or whitespace. It also throws when sanitizing removes
        /// everything, as with "???", which becomes "_" and then trims to empty.
        /// </summary>
        private static string SanitizeRequiredPart(
            string value,
            string parameterName)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException(
                    "A file base name is required.",
                    parameterName);

            string sanitized = SanitizePart(value);

            if (sanitized.Length == 0)
                throw new ArgumentException(
                    "The file base name contains no usable characters.",
                    parameterName);

            return sanitized;
        }

        /// <summary>
        /// Null or whitespace means no suffix; Create also drops a suffix that sanitizes to an
        /// empty string.
        /// </summary>
        private static string SanitizeOptionalPart(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            return SanitizePart(value);
        }

        /// <summary>
        /// Replaces each run of unusable characters (control characters below 32 and the listed
        /// reserved ones) with a single underscore. It then trims spaces, dots and underscores from
        /// both ends, so "a//b" becomes "a_b", and "x?" becomes "x_" and then "x".
        /// </summary>
        private static string SanitizePart(string value)
        {
            var result = new StringBuilder();
            bool previousWasSeparator = false;
            string trimmedValue = value.Trim();

            for (int i = 0; i < trimmedValue.Length; i++)
            {
                char character = trimmedValue[i];

                // Keep file names portable across Windows, macOS, Linux, cloud sync services and ZIP tools.
                if (character < 32 ||
                    character == '<' ||
                    character == '>' ||
                    character == ':' ||
                    character == '"' ||
                    character == '/' ||
                    character == '\\' ||
                    character == '|' ||
                    character == '?' ||
                    character == '*')
                {
                    // Only the first character of a run emits '_'; any kept character resets the
                    // flag.
                    if (!previousWasSeparator)
                    {
                        result.Append('_');
                        previousWasSeparator = true;
                    }

                    continue;
                }

                result.Append(character);
                previousWasSeparator = false;
            }

            return result.ToString().Trim(new char[] { ' ', '.', '_' });
        }
    }
}
