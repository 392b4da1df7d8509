/*
 * Packs the three exported documents into an in-memory ZIP file and returns its bytes. Entry names
 * come from a SimulationExportFileNames and contents from a SimulationExportPackage, and each
 * document is stored as UTF-8 text without a byte order mark.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace HarmonicOscillator.Core.Export
{
    public static class SimulationExportArchive
    {
        public static byte[] Create(
            SimulationExportFileNames names,
            SimulationExportPackage package)
        {
            if (names == null)
                throw new ArgumentNullException("names");

            if (package == null)
                throw new ArgumentNullException("package");

            using (var stream = new MemoryStream())
            {
                // The archive leaves the MemoryStream open and must be disposed before ToArray,
                // because the ZIP central directory is written on disposal; reading the stream
                // inside this block would give an incomplete archive.
                using (
                    var archive = new ZipArchive(
                        stream,
                        ZipArchiveMode.Create,
                        true,
                        Encoding.UTF8))
                {
                    AddDocument(
                        archive,
                        names.TimeSeriesFileName,
                        package.TimeSeriesCsv);

                    AddDocument(
                        archive,
                        names.SummaryFileName,
                        package.SummaryCsv);

                    AddDocument(
                        archive,
                        names.ConfigurationFileName,
                        package.ConfigurationJson);
                }

                return stream.ToArray();
            }
        }

        private static void AddDocument(
            ZipArchive archive,
            string name,
            string content)
        {
            using (
                Stream documentStream =
                    archive
                        .CreateEntry(name, CompressionLevel.Fastest)
                        .Open())
            {
                // Disposing the writer flushes the text into the entry stream before the entry is
                // closed.
                using (
                    var writer =
                        new StreamWriter(
                            documentStream,
                            new UTF8Encoding(false)))
                {
                    writer.Write(content);
                }
            }
        }
    }
}
