/*
 * Tests the export path. SimulationDataExporter turns a controller into a package of time-series
 * CSV, summary CSV and configuration JSON. SimulationExportWriter writes the package into a folder
 * and refuses to overwrite, and SimulationExportArchive zips the same three texts.
 * SimulationExportFileNames builds sanitized names from a base, an optional timestamp and an
 * optional suffix. Each test instance gets its own temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using HarmonicOscillator.Core.Export;
using HarmonicOscillator.Core.Simulation;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test writes into its own fresh folder.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "ho-export-" + Guid.NewGuid().ToString("N"));

        private static SimulationController CreateController()
        {
            // A 0.5 s step over 3 s gives 6 steps, so 7 samples at times 0 to 3.
            return new SimulationController(new SimulationSettings(1, 1, 1, 0, 0.5, 3, 0.01, true));
        }

        public void Dispose()
        {
            // Some tests never create the folder, so its existence is checked first.
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Export_WritesTheThreeFilesIntoAFolder()
        {
            SimulationController controller = CreateController();
            SimulationExportPackage package = new SimulationDataExporter().CreatePackage(
                controller,
                new SimulationExportOptions(SimulationDecimalSeparator.Dot, 3));
            SimulationExportFileNames names = SimulationExportFileNames.Create("run", false, DateTime.Now);

            SimulationExportWriteResult written = new SimulationExportWriter().Write(directory, names, package);

            string[] rows = File.ReadAllLines(written.TimeSeriesPath);
            // One header plus the 7 samples (steps 0 to 6) makes 8 lines.
            Assert.Equal(8, rows.Length);
            Assert.StartsWith("Step,Time_s,Exact_Position_m,", rows[0]);
            // Step and Time, then five columns for each of the five methods: 2 + 25 = 27.
            Assert.Equal(2 + 5 * 5, rows[0].Split(',').Length);
            // The last row is step 6 at 3.000 s, with three decimals as set in the options.
            Assert.StartsWith("6,3.000,", rows[7]);
            // Explicit Euler stopped early, so its later fields are left empty.
            SimulationResult euler = controller.GetResult(SimulationMethod.ExplicitEuler);
            Assert.True(euler.StoppedEarly);
            // Index 7 is the first Explicit Euler column, after Step, Time and the five Exact
            // columns; it stays empty once Euler has stopped.
            Assert.Equal(string.Empty, rows[7].Split(',')[7]);

            string[] summary = File.ReadAllLines(written.SummaryPath);
            Assert.StartsWith("Explicit Euler,", summary[2]);
            // Explicit Euler's summary row ends with its status and its final time in three
            // invariant-culture decimals.
            Assert.EndsWith(",StoppedEarly," + euler.FinalTime.ToString("F3", System.Globalization.CultureInfo.InvariantCulture), summary[2]);
            // The configuration JSON writes numbers with a dot regardless of the options'
            // separator.
            Assert.Contains("\"timeStep\": 0.5,", File.ReadAllText(written.ConfigurationPath));
        }

        [Fact]
        public void Export_RefusesToOverwriteAndWritesNothing()
        {
            SimulationExportPackage package = new SimulationDataExporter().CreatePackage(CreateController(), SimulationExportOptions.CreateDefault());
            SimulationExportFileNames names = SimulationExportFileNames.Create("run", false, DateTime.Now);
            Directory.CreateDirectory(directory);
            // Only one of the three target names is taken beforehand.
            File.WriteAllText(Path.Combine(directory, names.SummaryFileName), "kept");

            Assert.Throws<IOException>(() => new SimulationExportWriter().Write(directory, names, package));

            // Nothing else is written, so the clash is detected before any file is created, and
            // the existing file is left as it was.
            Assert.Single(Directory.GetFiles(directory));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(directory, names.SummaryFileName)));
        }

        [Fact]
        public void Export_CommaDecimalsGiveSemicolonColumns()
        {
            SimulationExportPackage package = new SimulationDataExporter().CreatePackage(
                CreateController(),
                new SimulationExportOptions(SimulationDecimalSeparator.Comma, 2));

            // Rows are separated by CRLF.
            string[] rows = package.TimeSeriesCsv.Split("\r\n");
            Assert.StartsWith("Step;Time_s;", rows[0]);
            // With a comma decimal separator, fields are split by semicolons. Row 2 is step 1 at t
            // = 0.50, and the exact position cos(0.5) ≈ 0.8776 rounds to 0,88.
            Assert.StartsWith("1;0,50;0,88;", rows[2]);
        }

        [Fact]
        public void Archive_HoldsTheThreeFiles()
        {
            SimulationExportPackage package = new SimulationDataExporter().CreatePackage(CreateController(), SimulationExportOptions.CreateDefault());
            SimulationExportFileNames names = SimulationExportFileNames.Create("run", false, DateTime.Now);

            byte[] bytes = SimulationExportArchive.Create(names, package);

            using var archive = new ZipArchive(new MemoryStream(bytes));
            // The archive holds the three files in the order time series, summary, configuration.
            Assert.Equal(
                new[] { "run_timeseries.csv", "run_summary.csv", "run_configuration.json" },
                archive.Entries.Select(entry => entry.FullName));
            // The second entry's content equals the package's summary text exactly.
            using var reader = new StreamReader(archive.Entries[1].Open());
            Assert.Equal(package.SummaryCsv, reader.ReadToEnd());
        }

        [Fact]
        public void FileNames_JoinBaseTimestampAndSuffixAndDropUnsafeCharacters()
        {
            SimulationExportFileNames names = SimulationExportFileNames.Create(" my:run ", true, new DateTime(2026, 1, 2, 3, 4, 5), "a/b");

            // Surrounding spaces are trimmed, ':' and '/' become '_', and the timestamp is
            // formatted as year-month-day_hour-minute-second before the suffix.
            Assert.Equal("my_run_2026-01-02_03-04-05_a_b_timeseries.csv", names.TimeSeriesFileName);
            Assert.Equal("my_run_2026-01-02_03-04-05_a_b.zip", names.ArchiveFileName);
            // A blank base, or one made only of unsafe characters, is refused.
            Assert.Throws<ArgumentException>(() => SimulationExportFileNames.Create("  ", false, DateTime.Now));
            Assert.Throws<ArgumentException>(() => SimulationExportFileNames.Create("??", false, DateTime.Now));
        }
    }
}
