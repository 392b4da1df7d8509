/*
 * Supplies directory handling for exports under Unity: a default data folder beneath the user's
 * documents, no directory picker, and opening a folder through the system's URL handler.
 */
using System;
using System.IO;
using UnityEngine;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class UnitySimulationExportPlatform : ISimulationExportPlatform
    {
        public string DefaultDirectory
        {
            get
            {
                string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // Falls back to Unity's per-application persistent data path when no documents
                // folder is reported.
                if (string.IsNullOrWhiteSpace(documents))
                {
                    documents = Application.persistentDataPath;
                }

                return Path.Combine(documents, "HarmonicOscillator", "Data");
            }
        }

        public bool CanBrowseForDirectory => false;

        /// <summary>
        /// Always declines and returns an empty path, in line with CanBrowseForDirectory being
        /// false.
        /// </summary>
        public bool TrySelectDirectory(string currentDirectory, out string selectedDirectory)
        {
            selectedDirectory = string.Empty;
            return false;
        }

        public void RevealDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException("A directory is required.", "directoryPath");
            }

            // GetFullPath makes a relative path absolute against the working directory, which the
            // Uri constructor needs; AbsoluteUri then yields a file URI for OpenURL.
            Application.OpenURL(new Uri(Path.GetFullPath(directoryPath)).AbsoluteUri);
        }
    }
}
