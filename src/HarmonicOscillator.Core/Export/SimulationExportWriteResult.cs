/*
 * Holds the three full paths that SimulationExportWriter.Write returns after it has moved every
 * file into place; ResolvePath builds each one through Path.GetFullPath.
 */
using System;

namespace HarmonicOscillator.Core.Export
{
    /// <summary>
    /// Absolute locations of the files created by <see cref="SimulationExportWriter"/>.
    /// </summary>
    public sealed class SimulationExportWriteResult
    {
        public string TimeSeriesPath { get; }
        public string SummaryPath { get; }
        public string ConfigurationPath { get; }

        /// <summary>
        /// The constructor is internal and rejects a null path, so every instance carries three
        /// non-null strings.
        /// </summary>
        internal SimulationExportWriteResult(
            string timeSeriesPath,
            string summaryPath,
            string configurationPath)
        {
            TimeSeriesPath = timeSeriesPath ??
                throw new ArgumentNullException(nameof(timeSeriesPath));
            SummaryPath = summaryPath ??
                throw new ArgumentNullException(nameof(summaryPath));
            ConfigurationPath = configurationPath ??
                throw new ArgumentNullException(nameof(configurationPath));
        }
    }
}
