/*
 * Validates and normalizes the user's choices for saving simulation output: target directory, base
 * file name, timestamp flag, optional suffix, export options and whether to open the folder
 * afterwards. The constructor trims and resolves every input once, so the read-only properties can
 * be used as they are. Browser downloads skip the directory entirely.
 */
using HarmonicOscillator.Core.Export;
using System;
using System.IO;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class SimulationSaveRequest
    {
        public string DirectoryPath { get; }
        public string BaseFileName { get; }
        public bool UseTimestamp { get; }
        public string CustomSuffix { get; }
        public SimulationExportOptions ExportOptions { get; }
        public bool OpenFolderAfterSaving { get; }
        public bool IsBrowserDownload { get; }

        public SimulationSaveRequest(
            string directoryPath,
            string baseFileName,
            bool useTimestamp,
            string customSuffix,
            SimulationExportOptions exportOptions,
            bool openFolderAfterSaving,
            bool isBrowserDownload = false)
        {
            // A directory is required only for file-system saves, so a browser download may pass a
            // null or blank path without failing.
            if (!isBrowserDownload && string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException("A save directory is required.", nameof(directoryPath));
            }

            if (string.IsNullOrWhiteSpace(baseFileName))
            {
                throw new ArgumentException("A file base name is required.", nameof(baseFileName));
            }

            if (exportOptions == null)
            {
                throw new ArgumentNullException(nameof(exportOptions));
            }

            IsBrowserDownload = isBrowserDownload;
            // Browser downloads store an empty directory. Otherwise the trimmed path is made
            // absolute, so a relative value such as " exports " resolves against the process's
            // current directory.
            DirectoryPath = isBrowserDownload
                ? string.Empty
                : Path.GetFullPath(directoryPath.Trim());
            BaseFileName = baseFileName.Trim();
            UseTimestamp = useTimestamp;
            // Null, empty and whitespace-only suffixes all become an empty string, so consumers
            // never see null here.
            CustomSuffix = string.IsNullOrWhiteSpace(customSuffix)
                ? string.Empty
                : customSuffix.Trim();
            ExportOptions = exportOptions;
            // Opening the folder is forced off for browser downloads even when requested, since
            // they have no local directory.
            OpenFolderAfterSaving = !isBrowserDownload && openFolderAfterSaving;
        }
    }
}
