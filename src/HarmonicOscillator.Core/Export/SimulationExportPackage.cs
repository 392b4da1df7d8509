using System;

namespace HarmonicOscillator.Core.Export
{
    /// <summary>
    /// The exact text payloads of one existing-data export.  Producing this object
    /// is pure and does not access a file system.
    /// </summary>
    public sealed class SimulationExportPackage
    {
        /// <summary>
        /// Never null, because the constructor rejects null for all three payloads.
        /// </summary>
        public string TimeSeriesCsv { get; }
        public string SummaryCsv { get; }
        public string ConfigurationJson { get; }

        /// <summary>
        /// Internal so that only this assembly builds packages; empty strings are accepted, while
        /// null fails at once.
        /// </summary>
        internal SimulationExportPackage(
            string timeSeriesCsv,
            string summaryCsv,
            string configurationJson)
        {
            TimeSeriesCsv = timeSeriesCsv ??
                throw new ArgumentNullException(nameof(timeSeriesCsv));
            SummaryCsv = summaryCsv ??
                throw new ArgumentNullException(nameof(summaryCsv));
            ConfigurationJson = configurationJson ??
                throw new ArgumentNullException(nameof(configurationJson));
        }
    }
}
