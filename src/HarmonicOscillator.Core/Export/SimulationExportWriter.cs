/*
 * Write checks its arguments and resolves each leaf name to a full path that must stay under the
 * full directory path. It fails before touching the disk if any target file already exists. It
 * then creates the directory, writes all three payloads to temporary siblings that share one
 * random suffix, and moves them into place one at a time. If any write or move throws, it removes
 * the temporaries and the final files this call already moved, then rethrows.
 */
using System;
using System.IO;
using System.Text;

namespace HarmonicOscillator.Core.Export
{
    /// <summary>
    /// Writes an approved export package as three companion UTF-8 text files without
    /// byte-order marks.  Existing paths are never replaced; each file is first
    /// written to a sibling temporary path and then moved to its final location.
    /// </summary>
    public sealed class SimulationExportWriter
    {
        /// <summary>
        /// Passing false keeps the preamble out, so each file begins directly with its CSV or JSON
        /// text.
        /// </summary>
        private static readonly Encoding Utf8WithoutBom =
            new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        public SimulationExportWriteResult Write(
            string directoryPath,
            SimulationExportFileNames fileNames,
            SimulationExportPackage package)
        {
            if (String.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException(
                    "An export directory is required.",
                    nameof(directoryPath));
            }

            if (fileNames == null)
            {
                throw new ArgumentNullException(nameof(fileNames));
            }

            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            // The directory is resolved once, so every path built below and the prefix check in
            // ResolvePath use the same absolute directory.
            string fullDirectoryPath = Path.GetFullPath(directoryPath);
            string timeSeriesPath = ResolvePath(
                fullDirectoryPath,
                fileNames.TimeSeriesFileName);
            string summaryPath = ResolvePath(
                fullDirectoryPath,
                fileNames.SummaryFileName);
            string configurationPath = ResolvePath(
                fullDirectoryPath,
                fileNames.ConfigurationFileName);

            // All three checks run before the directory or any temporary file is created, so a
            // name clash leaves the disk unchanged.
            EnsureDoesNotExist(timeSeriesPath);
            EnsureDoesNotExist(summaryPath);
            EnsureDoesNotExist(configurationPath);

            Directory.CreateDirectory(fullDirectoryPath);

            // The N format yields 32 hex digits with no hyphens; for example, series.csv is staged
            // as series.csv.<suffix>.tmp in the same directory.
            string temporarySuffix = Guid.NewGuid().ToString("N");
            string temporaryTimeSeriesPath =
                timeSeriesPath + "." + temporarySuffix + ".tmp";
            string temporarySummaryPath =
                summaryPath + "." + temporarySuffix + ".tmp";
            string temporaryConfigurationPath =
                configurationPath + "." + temporarySuffix + ".tmp";

            // These flags let the rollback delete only the final files this call moved into place,
            // never a file that someone else created at the same path.
            bool timeSeriesCommitted = false;
            bool summaryCommitted = false;
            bool configurationCommitted = false;

            try
            {
                File.WriteAllText(
                    temporaryTimeSeriesPath,
                    package.TimeSeriesCsv,
                    Utf8WithoutBom);
                File.WriteAllText(
                    temporarySummaryPath,
                    package.SummaryCsv,
                    Utf8WithoutBom);
                File.WriteAllText(
                    temporaryConfigurationPath,
                    package.ConfigurationJson,
                    Utf8WithoutBom);

                // File.Move without an overwrite argument throws if the destination now exists, so
                // a file created after the earlier checks stops the commit here.
                File.Move(temporaryTimeSeriesPath, timeSeriesPath);
                timeSeriesCommitted = true;

                File.Move(temporarySummaryPath, summaryPath);
                summaryCommitted = true;

                File.Move(temporaryConfigurationPath, configurationPath);
                configurationCommitted = true;
            }
            catch
            {
                // After a successful move the temporary path no longer exists, so these calls only
                // remove files still waiting to be moved.
                DeleteIfExists(temporaryTimeSeriesPath);
                DeleteIfExists(temporarySummaryPath);
                DeleteIfExists(temporaryConfigurationPath);

                if (timeSeriesCommitted)
                {
                    DeleteIfExists(timeSeriesPath);
                }

                if (summaryCommitted)
                {
                    DeleteIfExists(summaryPath);
                }

                if (configurationCommitted)
                {
                    DeleteIfExists(configurationPath);
                }

                throw;
            }

            return new SimulationExportWriteResult(
                timeSeriesPath,
                summaryPath,
                configurationPath);
        }

        /// <summary>
        /// Rejects names that have a directory part: for sub/a.csv, GetFileName returns a.csv,
        /// which differs from the input. A name like .. passes that test, but GetFullPath then
        /// resolves it to the parent, which fails the prefix check.
        /// </summary>
        private static string ResolvePath(string directoryPath, string fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName) ||
                !String.Equals(
                    Path.GetFileName(fileName),
                    fileName,
                    StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    "Export file names must be non-empty leaf names.",
                    nameof(fileName));
            }

            string fullPath = Path.GetFullPath(Path.Combine(directoryPath, fileName));
            // The appended separator keeps a sibling such as C:\out2 from matching the directory
            // C:\out; the comparison ignores case.
            string directoryPrefix = directoryPath.TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar) +
                Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(
                    directoryPrefix,
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    "An export file resolved outside the target directory.",
                    nameof(fileName));
            }

            return fullPath;
        }

        private static void EnsureDoesNotExist(string path)
        {
            if (File.Exists(path))
            {
                throw new IOException(
                    "The export file already exists: " + path);
            }
        }

        private static void DeleteIfExists(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
