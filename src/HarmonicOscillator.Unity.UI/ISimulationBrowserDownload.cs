/*
 * Declares one operation that takes a file name and archive bytes to prepare a browser download.
 */
namespace HarmonicOscillator.Unity.UI
{
    public interface ISimulationBrowserDownload
    {
        void Prepare(string fileName, byte[] archive);
    }
}
