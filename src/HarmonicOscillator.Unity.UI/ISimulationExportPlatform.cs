/*
 * Declares the platform services used for exports: a default directory, an optional directory
 * picker in try-pattern form, and revealing a directory.
 */
namespace HarmonicOscillator.Unity.UI
{
    public interface ISimulationExportPlatform
    {
        string DefaultDirectory { get; }
        bool CanBrowseForDirectory { get; }

        bool TrySelectDirectory(
            string currentDirectory,
            out string selectedDirectory);

        void RevealDirectory(string directoryPath);
    }
}
