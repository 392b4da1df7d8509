/*
 * Drives the laboratory through its named controls to check the performance study plot and the
 * export of results. The study tests check point counts, metric choices, and that a refused study
 * keeps the previous points. The save tests check file names, decimal separators, refusal of
 * clashes and bad inputs, opening the folder, and a zip handed to a browser download instead of
 * files on disk. Each test instance writes into its own temporary directory, which Dispose removes
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using HarmonicOscillator.Core.Performance;
using HarmonicOscillator.Core.Simulation;
using HarmonicOscillator.Unity.UI;
using UnityEngine.UIElements;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class StudyAndSaveTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh, unique folder.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "ho-save-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Tests that never save leave no folder behind, hence the check before deleting.
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void PerformanceStudy_PlotsEveryNumericalMethodAtEveryTimeStep()
        {
            var laboratory = new Laboratory();

            laboratory.Click("performance-study-button");

            var plot = laboratory.Q<SimulationTradeoffPlotView>();
            // The exact method is not plotted, so 4 numerical methods times the default time steps
            // give the points. The label's 20 implies 5 default steps.
            Assert.Equal(4 * SimulationBenchmarkOptions.CreateDefault().TimeSteps.Count, plot.PointCount);
            Assert.True(plot.ParetoPointCount > 0);
            Assert.Contains(plot.Children().SelectMany(AllTexts), text => text.StartsWith("Lower-left is better | points=20 | Pareto="));

            // 1.12 / 0.02 rounds up to 56.00000000000001, yet step 56 already reaches T.
            laboratory.Click("initial-conditions-button");
            // 1.12 s is a total time that a step of 0.02 does not divide exactly in floating
            // point.
            laboratory.Set("initial-total-time-field", "1.12");
            laboratory.Click("initial-conditions-apply-button");
            laboratory.Click("performance-study-button");
            // All 20 points are still produced, so the 0.02 step is neither refused nor dropped.
            Assert.Equal(20, plot.PointCount);
        }

        [Fact]
        public void PerformanceStudy_FollowsTheChosenMetricsAndKeepsItsPointsWhenRefused()
        {
            var laboratory = new Laboratory();
            var plot = laboratory.Q<SimulationTradeoffPlotView>();
            laboratory.Click("performance-study-button");

            // The choice fields take the enum member names as their values.
            laboratory.Set("tradeoff-error-metric-choice", "MaxAbsoluteEnergyErrorPercent");
            laboratory.Set("tradeoff-cost-metric-choice", "AccelerationEvaluations");
            Assert.Equal(SimulationBenchmarkErrorMetric.MaxAbsoluteEnergyErrorPercent, plot.ErrorMetric);
            Assert.Equal(SimulationBenchmarkCostMetric.AccelerationEvaluations, plot.CostMetric);
            Assert.Contains("Max |energy error| (%)", AllTexts(plot));

            // 5000 s at the study's step of 0.02 would need 250000 steps, so the study is refused.
            laboratory.Simulation.Configure(new SimulationSettings(1, 1, 1, 0, 0.1, 5000, 0.15, true));
            laboratory.Click("performance-study-button");

            Assert.StartsWith("The performance study would require 250000 steps for dt=0.02", laboratory.Status);
            // The refused study leaves the earlier 20 points on the plot.
            Assert.Equal(20, plot.PointCount);

            laboratory.Click("initial-conditions-button");
            laboratory.Click("initial-conditions-apply-button");
            // Applying initial conditions clears the plot, since its points no longer match the
            // settings.
            Assert.Equal(0, plot.PointCount);
        }

        /// <summary>
        /// Gathers the text of every text element under the given element, depth first, the
        /// element's own text first.
        /// </summary>
        private static IEnumerable<string> AllTexts(VisualElement element)
        {
            IEnumerable<string> own = element is TextElement text ? new[] { text.text } : new string[0];
            return own.Concat(element.Children().SelectMany(AllTexts));
        }

        [Fact]
        public void Save_WritesTheThreeFilesWithTheChosenNamesAndSeparator()
        {
            var laboratory = new Laboratory();
            laboratory.Click("save-button");
            laboratory.Set("save-directory-field", directory);
            laboratory.Set("save-base-name-field", "lab");
            laboratory.Set("save-suffix-field", "run 1");
            laboratory.Set("save-timestamp-toggle", false);
            laboratory.Set("save-decimal-separator-choice", "Comma");

            // Timestamp off keeps the file names predictable. The comma decimal separator changes
            // the number format in the CSV files.
            laboratory.Click("save-confirm-button");

            Assert.False(laboratory.Q<SimulationSaveDialogView>().IsOpen);
            // Files are named base_suffix_kind. The names are sorted ordinally so the comparison
            // does not depend on directory order.
            Assert.Equal(
                new[] { "lab_run 1_configuration.json", "lab_run 1_summary.csv", "lab_run 1_timeseries.csv" },
                Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            string[] rows = File.ReadAllLines(Path.Combine(directory, "lab_run 1_timeseries.csv"));
            Assert.Equal(602, rows.Length);
            // With a comma decimal separator the fields are separated by semicolons, and numbers
            // carry six decimal places.
            Assert.StartsWith("1;0,100000;0,995004;", rows[2]);
            Assert.EndsWith(directory, laboratory.Status);
        }

        [Fact]
        public void Save_RefusesClashesAndEmptyNamesAndRevealsTheFolderWhenAsked()
        {
            var laboratory = new Laboratory();
            var dialog = laboratory.Q<SimulationSaveDialogView>();
            laboratory.Click("save-button");
            laboratory.Set("save-directory-field", directory);
            laboratory.Set("save-timestamp-toggle", false);
            laboratory.Set("save-open-folder-toggle", true);
            // Opening the folder shows up as an OpenURL line on the console. The finally block
            // restores the console even if the click throws.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                laboratory.Click("save-confirm-button");
            }
            finally
            {
                Console.SetOut(console);
            }

            // The folder is opened through its file URI.
            Assert.Contains("OpenURL: " + new Uri(directory).AbsoluteUri, output.ToString());
            string summary = File.ReadAllText(Path.Combine(directory, "harmonic-oscillator_summary.csv"));

            // Different settings but the same default names, with timestamp off, make the next
            // save clash with the existing files.
            laboratory.Simulation.Configure(new SimulationSettings(2, 1, 1, 0, 0.1, 10, 0.15, true));
            laboratory.Click("save-button");
            laboratory.Click("save-confirm-button");
            Assert.True(dialog.IsOpen);
            Assert.StartsWith("The export file already exists: ", laboratory.Q<Label>("save-validation-message").text);
            // The clash is refused: no extra file is written, the summary is left unchanged, and
            // the dialog stays open.
            Assert.Equal(3, Directory.GetFiles(directory).Length);
            Assert.Equal(summary, File.ReadAllText(Path.Combine(directory, "harmonic-oscillator_summary.csv")));

            laboratory.Set("save-base-name-field", " ");
            laboratory.Click("save-confirm-button");
            // A whitespace-only base name is refused with an argument message that includes the
            // parameter name.
            Assert.Equal("A file base name is required. (Parameter 'baseFileName')", laboratory.Q<Label>("save-validation-message").text);

            laboratory.Set("save-base-name-field", "lab");
            laboratory.Set("save-precision-field", "many");
            laboratory.Click("save-confirm-button");
            // A precision that is not a whole number is refused before anything is written.
            Assert.Equal("Decimal places must be a whole number.", laboratory.Q<Label>("save-validation-message").text);
            Assert.True(dialog.IsOpen);

            laboratory.Set("save-precision-field", "6");
            laboratory.Set("save-directory-field", "/sys/oscillator-data");
            laboratory.Click("save-confirm-button");
            // A folder that cannot be written to shows the access error in the dialog, which stays
            // open.
            Assert.Equal("Access to the path '/sys/oscillator-data' is denied.", laboratory.Q<Label>("save-validation-message").text);
            Assert.True(dialog.IsOpen);
        }

        [Fact]
        public void Save_HandsAZipToABrowserDownloadWhenOneIsGiven()
        {
            var laboratory = new Laboratory();
            var download = new RecordingDownload();
            var root = new VisualElement();
            // With a browser download given, saving packs the three exports into one zip instead
            // of writing files.
            using var binder = new MainViewBinder(root, laboratory.Simulation, null, download);
            root.Q<Button>("save-button").Click();
            root.Q<TextField>("save-base-name-field").value = "lab";
            root.Q<Toggle>("save-timestamp-toggle").value = false;

            root.Q<Button>("save-confirm-button").Click();

            Assert.Equal("lab.zip", download.FileName);
            using var archive = new ZipArchive(new MemoryStream(download.Archive));
            // The zip entries come in the order time series, summary, configuration.
            Assert.Equal(new[] { "lab_timeseries.csv", "lab_summary.csv", "lab_configuration.json" }, archive.Entries.Select(entry => entry.Name));
            Assert.False(root.Q<SimulationSaveDialogView>().IsOpen);
        }

        /// <summary>
        /// Keeps the file name and bytes from the latest Prepare call so the test can inspect them.
        /// </summary>
        private sealed class RecordingDownload : ISimulationBrowserDownload
        {
            public string FileName { get; private set; }

            public byte[] Archive { get; private set; }

            public void Prepare(string fileName, byte[] archive)
            {
                FileName = fileName;
                Archive = archive;
            }
        }
    }
}
