/*
 * Builds the main screen entirely from code inside a given root element and wires it to a
 * SimulationControllerBehaviour. Toolbar buttons either call the behaviour's playback methods or
 * open dialogs, and every PresentationChanged event redraws the tracks, error plots, summary table
 * and status line from the controller's current step. Display settings and theme are held here and
 * pushed to the views whenever they change. The performance study and saving run on demand from
 * their buttons; failures are reported in the status label or in the save dialog. Dispose unhooks
 * the event and removes the view, so the behaviour no longer calls Refresh on a detached view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using HarmonicOscillator.Core.Export;
using HarmonicOscillator.Core.Performance;
using HarmonicOscillator.Core.Simulation;
using HarmonicOscillator.Unity.Simulation;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Builds the main view in code inside the root it is handed (toolbar, oscillation view,
    /// analysis view and the dialogs) and keeps every view in step with the simulation component.
    /// </summary>
    public sealed class MainViewBinder : IDisposable
    {
        /// <summary>
        /// The element the view is added to at the end of the constructor and removed from in
        /// Dispose.
        /// </summary>
        private readonly VisualElement root;
        private readonly SimulationControllerBehaviour controllerBehaviour;
        private readonly ISimulationExportPlatform exportPlatform;
        /// <summary>
        /// Null when saves go only to a folder; whether it is null also decides what the save
        /// dialog is told about download support.
        /// </summary>
        private readonly ISimulationBrowserDownload browserDownload;
        private readonly VisualElement view;
        private readonly Label statusLabel;
        private readonly Dictionary<SimulationMethod, VisualElement> methodCards;
        private readonly Dictionary<SimulationMethod, SpringMassTrackView> tracks;
        private readonly SimulationComparisonPlotView positionErrorPlot;
        private readonly SimulationComparisonPlotView energyErrorPlot;
        private readonly SimulationSummaryTableView summaryTable;
        private readonly SimulationTradeoffPlotView tradeoffPlot;
        private readonly DropdownField costMetricChoice;
        private readonly DropdownField errorMetricChoice;
        private readonly InitialConditionsDialogView initialConditionsDialog;
        private readonly AnalysisSettingsDialogView analysisSettingsDialog;
        private readonly AboutDialogView aboutDialog;
        private readonly StudentGuideDialogView studentGuideDialog;
        private readonly SimulationSaveDialogView saveDialog;
        /// <summary>
        /// Replaced as a whole by the analysis dialog, read by ApplyDisplaySettings, and handed to
        /// that dialog as its starting values.
        /// </summary>
        private SimulationDisplaySettings displaySettings;
        /// <summary>
        /// Starts as Dark and is toggled by OnThemeClicked; the card titles and tracks take their
        /// first accent colors from it in the constructor.
        /// </summary>
        private SimulationUiTheme theme;

        /// <summary>
        /// Raised when the user presses Exit.
        /// </summary>
        public event Action ExitRequested;

        /// <summary>
        /// A null export platform becomes UnitySimulationExportPlatform; with a browser download,
        /// saves go to it as a ZIP instead of into a folder.
        /// </summary>
        public MainViewBinder(
            VisualElement root,
            SimulationControllerBehaviour controllerBehaviour,
            ISimulationExportPlatform exportPlatform,
            ISimulationBrowserDownload browserDownload)
        {
            // Root and behaviour are required; the export platform falls back to the Unity one,
            // while browserDownload may stay null.
            this.root = root ?? throw new ArgumentNullException(nameof(root));
            this.controllerBehaviour = controllerBehaviour ?? throw new ArgumentNullException(nameof(controllerBehaviour));
            this.exportPlatform = exportPlatform ?? new UnitySimulationExportPlatform();
            this.browserDownload = browserDownload;
            displaySettings = SimulationDisplaySettings.CreateDefault();
            theme = SimulationUiTheme.Dark;

            view = new VisualElement { name = "main-view" };
            view.AddToClassList("main-view");

            VisualElement toolbar = new VisualElement { name = "toolbar" };
            toolbar.AddToClassList("main-toolbar");
            // The playback buttons call the behaviour directly; every other button runs one of
            // this class's handlers.
            toolbar.Add(CreateButton("play-button", "Play", controllerBehaviour.Play));
            toolbar.Add(CreateButton("pause-button", "Pause", controllerBehaviour.Pause));
            toolbar.Add(CreateButton("step-button", "Step", controllerBehaviour.Step));
            toolbar.Add(CreateButton("reset-button", "Reset", controllerBehaviour.ResetPlayback));
            toolbar.Add(CreateButton("initial-conditions-button", "Initial Conditions", OnInitialConditionsClicked));
            toolbar.Add(CreateButton("analysis-settings-button", "Analysis Settings", OnAnalysisSettingsClicked));
            toolbar.Add(CreateButton("save-button", "Save", OnSaveClicked));
            toolbar.Add(CreateButton("theme-button", "Theme", OnThemeClicked));
            toolbar.Add(CreateButton("about-button", "About", OnAboutClicked));
            toolbar.Add(CreateButton("student-guide-button", "Student Guide", OnStudentGuideClicked));
            toolbar.Add(CreateButton("exit-button", "Exit", OnExitClicked));
            statusLabel = new Label { name = "status-label" };
            statusLabel.AddToClassList("main-status");
            toolbar.Add(statusLabel);
            view.Add(toolbar);

            VisualElement oscillationView = new VisualElement { name = "oscillation-view" };
            oscillationView.AddToClassList("oscillation-view");
            methodCards = new Dictionary<SimulationMethod, VisualElement>();
            tracks = new Dictionary<SimulationMethod, SpringMassTrackView>();
            // One card and one track per method, in display order; both dictionaries are keyed by
            // method so that later visibility and theme changes can find them.
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                VisualElement card = new VisualElement { name = "oscillation-card-" + method };
                card.AddToClassList("method-card");
                Label title = new Label(SimulationMethodPresentation.GetDisplayName(method));
                title.AddToClassList("method-card-title");
                title.style.color = SimulationMethodPresentation.GetAccentColor(method, theme);
                SpringMassTrackView track = new SpringMassTrackView(
                    SimulationMethodPresentation.GetDisplayName(method),
                    SimulationMethodPresentation.GetAccentColor(method, theme));
                card.Add(title);
                card.Add(track);
                oscillationView.Add(card);
                methodCards.Add(method, card);
                tracks.Add(method, track);
            }

            view.Add(oscillationView);

            VisualElement analysisView = new VisualElement { name = "analysis-view" };
            analysisView.AddToClassList("analysis-view");
            positionErrorPlot = new SimulationComparisonPlotView(SimulationHistoryMetric.PositionError)
            {
                name = "position-error-plot",
            };
            energyErrorPlot = new SimulationComparisonPlotView(SimulationHistoryMetric.EnergyErrorPercent)
            {
                name = "energy-error-plot",
            };
            summaryTable = new SimulationSummaryTableView { name = "summary-table" };
            analysisView.Add(positionErrorPlot);
            analysisView.Add(energyErrorPlot);
            analysisView.Add(summaryTable);

            VisualElement studyControls = new VisualElement { name = "performance-study-controls" };
            studyControls.AddToClassList("performance-study-controls");
            studyControls.Add(CreateButton("performance-study-button", "Run Performance Study", OnPerformanceStudyClicked));
            // Each dropdown lists its enum's names with index 0 selected, so the selected metric
            // can be parsed back from its text.
            costMetricChoice = CreateMetricChoice(
                "tradeoff-cost-metric-choice",
                "Cost",
                typeof(SimulationBenchmarkCostMetric));
            errorMetricChoice = CreateMetricChoice(
                "tradeoff-error-metric-choice",
                "Error",
                typeof(SimulationBenchmarkErrorMetric));
            studyControls.Add(costMetricChoice);
            studyControls.Add(errorMetricChoice);
            analysisView.Add(studyControls);
            tradeoffPlot = new SimulationTradeoffPlotView { name = "tradeoff-plot" };
            analysisView.Add(tradeoffPlot);
            view.Add(analysisView);

            initialConditionsDialog = new InitialConditionsDialogView();
            initialConditionsDialog.ApplyRequested += OnInitialConditionsApplied;
            // Cancel and Close only hide a dialog; Apply and Save go through handlers that hide it
            // once their work has gone through.
            initialConditionsDialog.CancelRequested += initialConditionsDialog.Hide;
            analysisSettingsDialog = new AnalysisSettingsDialogView();
            analysisSettingsDialog.ApplyRequested += OnAnalysisSettingsApplied;
            analysisSettingsDialog.CancelRequested += analysisSettingsDialog.Hide;
            aboutDialog = new AboutDialogView();
            aboutDialog.CloseRequested += aboutDialog.Hide;
            studentGuideDialog = new StudentGuideDialogView();
            studentGuideDialog.CloseRequested += studentGuideDialog.Hide;
            // The second argument tells the dialog whether a browser download is available.
            saveDialog = new SimulationSaveDialogView(this.exportPlatform, browserDownload != null);
            saveDialog.SaveRequested += OnSaveRequested;
            saveDialog.CancelRequested += saveDialog.Hide;
            // Dialogs are added after the toolbar and both views, so UI Toolkit draws them on top
            // of those.
            view.Add(initialConditionsDialog);
            view.Add(analysisSettingsDialog);
            view.Add(aboutDialog);
            view.Add(studentGuideDialog);
            view.Add(saveDialog);

            root.Add(view);
            // Display settings are applied and the handler is attached before the first Refresh,
            // so the view shows the current step from the start and follows every later change.
            ApplyDisplaySettings();
            controllerBehaviour.PresentationChanged += Refresh;
            Refresh();
        }

        /// <summary>
        /// Undoes the two links the constructor made outside the view tree: the PresentationChanged
        /// handler and the view inside root.
        /// </summary>
        public void Dispose()
        {
            controllerBehaviour.PresentationChanged -= Refresh;
            root.Remove(view);
        }

        private static Button CreateButton(string name, string text, Action action)
        {
            Button button = new Button(action)
            {
                name = name,
                text = text,
            };

            button.AddToClassList("toolbar-button");
            return button;
        }

        private DropdownField CreateMetricChoice(string name, string label, Type metricType)
        {
            // The value is kept as a string, so SelectedCostMetric and SelectedErrorMetric parse
            // it back; a change in either dropdown re-reads both and hands the pair to the
            // tradeoff plot.
            DropdownField choice = new DropdownField(label, new List<string>(Enum.GetNames(metricType)), 0)
            {
                name = name,
            };

            choice.AddToClassList("tradeoff-metric-choice");
            // The lambda reads tradeoffPlot when a value changes, not when it is created, so the
            // plot only has to exist by the time the user picks a value; it is built after the
            // dropdowns in the constructor.
            choice.RegisterValueChangedCallback(evt => tradeoffPlot.SetMetrics(SelectedCostMetric, SelectedErrorMetric));
            return choice;
        }

        /// <summary>
        /// Enum.Parse on the selected text; every entry in the list came from Enum.GetNames of this
        /// same type.
        /// </summary>
        private SimulationBenchmarkCostMetric SelectedCostMetric =>
            (SimulationBenchmarkCostMetric)Enum.Parse(typeof(SimulationBenchmarkCostMetric), costMetricChoice.value);

        private SimulationBenchmarkErrorMetric SelectedErrorMetric =>
            (SimulationBenchmarkErrorMetric)Enum.Parse(typeof(SimulationBenchmarkErrorMetric), errorMetricChoice.value);

        /// <summary>
        /// Shows the controller's current step in every view.
        /// </summary>
        private void Refresh()
        {
            SimulationController controller = controllerBehaviour.Controller;
            SimulationSettings settings = controller.Settings;

            // The track spans the exact amplitude sqrt(x0^2 + (v0/w)^2), or 1 m when that is 0.
            double angularFrequency = Math.Sqrt(settings.SpringConstant / settings.Mass);
            // With x0 = 1 m, v0 = 0 and k = m = 1, w is 1 and the amplitude is 1 m; x0 = 0 and v0
            // = 2 m/s with w = 2 also give 1 m.
            double velocityTerm = settings.InitialVelocity / angularFrequency;
            double amplitude = Math.Sqrt(
                settings.InitialPosition * settings.InitialPosition + velocityTerm * velocityTerm);
            // Mass and spring constant are positive, so only x0 = v0 = 0 gives 0 here; the
            // fallback keeps the track's scale from being zero.
            double halfRange = amplitude > 0.0 ? amplitude : 1.0;

            foreach (KeyValuePair<SimulationMethod, SpringMassTrackView> entry in tracks)
            {
                // GetCurrentSample clamps to a method's last sample, so the track of a method that
                // stopped early stays at its final position.
                entry.Value.UpdateSample(controller.GetCurrentSample(entry.Key), halfRange);
            }

            // Both plots get every result and the current step, with the total time as their time
            // span; the table also gets the final step index.
            positionErrorPlot.UpdateResults(controller.Results, controller.CurrentStepIndex, settings.TotalTime);
            energyErrorPlot.UpdateResults(controller.Results, controller.CurrentStepIndex, settings.TotalTime);
            summaryTable.UpdateResults(controller.Results, controller.CurrentStepIndex, controller.FinalStepIndex);

            // The time shown is the exact method's sample at the current step, which always exists
            // because Exact never stops early; InvariantCulture keeps the decimal point a period.
            // Playing at step 150 of 600 with dt 0.1 reads "Playing | t = 15.00 s | step 150 /
            // 600".
            statusLabel.text = string.Format(
                CultureInfo.InvariantCulture,
                "{0} | t = {1:0.00} s | step {2} / {3}",
                controller.State,
                controller.GetCurrentSample(SimulationMethod.Exact).State.Time,
                controller.CurrentStepIndex,
                controller.FinalStepIndex);
        }

        private void ApplyDisplaySettings()
        {
            foreach (KeyValuePair<SimulationMethod, VisualElement> entry in methodCards)
            {
                // DisplayStyle.None removes a hidden card from the layout; the plots, table and
                // tradeoff plot receive the same settings and apply them themselves.
                entry.Value.style.display = displaySettings.IsVisibleInOscillation(entry.Key)
                    ? DisplayStyle.Flex
                    : DisplayStyle.None;
            }

            positionErrorPlot.ApplyDisplaySettings(displaySettings);
            energyErrorPlot.ApplyDisplaySettings(displaySettings);
            summaryTable.ApplyDisplaySettings(displaySettings);
            tradeoffPlot.ApplyDisplaySettings(displaySettings);
        }

        private void OnInitialConditionsClicked()
        {
            initialConditionsDialog.Show(controllerBehaviour.Controller.Settings);
        }

        /// <summary>
        /// A new run replaces the results, so the study measured on the old settings is cleared.
        /// </summary>
        private void OnInitialConditionsApplied(SimulationSettings settings)
        {
            controllerBehaviour.Configure(settings);
            tradeoffPlot.ClearStudy();
            // Hidden only after Configure returns, so an exception from Configure leaves the
            // dialog open.
            initialConditionsDialog.Hide();
        }

        private void OnAnalysisSettingsClicked()
        {
            analysisSettingsDialog.Show(displaySettings);
        }

        private void OnAnalysisSettingsApplied(SimulationDisplaySettings settings)
        {
            // Only stored and pushed to the views; the controller and its results are left
            // untouched.
            displaySettings = settings;
            ApplyDisplaySettings();
            analysisSettingsDialog.Hide();
        }

        private void OnThemeClicked()
        {
            // Dark becomes Light, and any other value becomes Dark.
            theme = theme == SimulationUiTheme.Dark ? SimulationUiTheme.Light : SimulationUiTheme.Dark;

            foreach (KeyValuePair<SimulationMethod, SpringMassTrackView> entry in tracks)
            {
                Color accentColor = SimulationUiThemePalette.GetMethodAccentColor(entry.Key, theme);
                entry.Value.ApplyTheme(theme, accentColor);
                // Q<Label>() returns the card's first Label, which is its title, because the title
                // is added to the card before the track.
                methodCards[entry.Key].Q<Label>().style.color = accentColor;
            }

            positionErrorPlot.ApplyTheme(theme);
            energyErrorPlot.ApplyTheme(theme);
            summaryTable.ApplyTheme(theme);
            tradeoffPlot.ApplyTheme(theme);
            analysisSettingsDialog.ApplyTheme(theme);
        }

        private void OnPerformanceStudyClicked()
        {
            SimulationBenchmarkStudy study;
            // Only ArgumentOutOfRangeException is turned into a status message; any other
            // exception passes out of the click handler.
            try
            {
                // A new runner for each study, measured on the current settings with the default
                // five time steps.
                study = new SimulationBenchmarkRunner().Run(
                    controllerBehaviour.Controller.Settings,
                    SimulationBenchmarkOptions.CreateDefault());
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // The plot keeps the study it had.
                statusLabel.text = exception.Message;
                return;
            }

            // The plot gets the metrics currently selected in the two dropdowns.
            tradeoffPlot.UpdateStudy(study, SelectedCostMetric, SelectedErrorMetric);
        }

        private void OnSaveClicked()
        {
            saveDialog.Show();
        }

        /// <summary>
        /// Writes the three files into the chosen folder, or hands them to the browser download as
        /// one ZIP. A refused save keeps the dialog open with its message, and nothing is written.
        /// </summary>
        private void OnSaveRequested(SimulationSaveRequest request)
        {
            try
            {
                // The names are fixed first, with DateTime.Now as the timestamp when the request
                // asks for one, and the same names then serve the files, the archive and the
                // status message.
                SimulationExportFileNames names = SimulationExportFileNames.Create(
                    request.BaseFileName,
                    request.UseTimestamp,
                    DateTime.Now,
                    request.CustomSuffix);
                SimulationExportPackage package = new SimulationDataExporter().CreatePackage(
                    controllerBehaviour.Controller,
                    request.ExportOptions);

                // browserDownload is used only on this path.
                if (request.IsBrowserDownload)
                {
                    browserDownload.Prepare(names.ArchiveFileName, SimulationExportArchive.Create(names, package));
                    statusLabel.text = "Prepared " + names.ArchiveFileName + " for download.";
                }
                else
                {
                    new SimulationExportWriter().Write(request.DirectoryPath, names, package);
                    statusLabel.text = "Saved " + names.TimeSeriesFileName + ", " + names.SummaryFileName +
                                       " and " + names.ConfigurationFileName + " to " + request.DirectoryPath;

                    if (request.OpenFolderAfterSaving)
                    {
                        // The folder is revealed only after Write has returned.
                        exportPlatform.RevealDirectory(request.DirectoryPath);
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                saveDialog.ShowValidationError(exception.Message);
                return;
            }

            // Reached only when nothing above threw, so the dialog closes only on a successful
            // save.
            saveDialog.Hide();
        }

        private void OnAboutClicked()
        {
            aboutDialog.Show();
        }

        private void OnStudentGuideClicked()
        {
            studentGuideDialog.Show();
        }

        private void OnExitClicked()
        {
            // The null-conditional call makes Exit do nothing when no one has subscribed.
            ExitRequested?.Invoke();
        }
    }
}
