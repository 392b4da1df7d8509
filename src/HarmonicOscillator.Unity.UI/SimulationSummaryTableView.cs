/*
 * Builds a UI Toolkit table with a header and one row per simulation method, showing error
 * statistics, step count and status up to the current step. UpdateResults first rebuilds the
 * accumulators and rows if the result set has changed, then asks each method's accumulator for a
 * summary at the current step and pushes it into that method's row binding. Visibility is kept as
 * a set of methods, separate from the rows. It can therefore be changed before any rows exist and
 * is applied whenever rows are rebuilt. The theme works the same way: the current theme is
 * reapplied to existing rows and passed to new ones.
 */
using HarmonicOscillator.Core.Simulation;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class SimulationSummaryTableView : VisualElement
    {
        /// <summary>
        /// Latest summary per method, filled only by UpdateResults. It is emptied on every rebuild,
        /// so GetSummary fails until the next update.
        /// </summary>
        private readonly Dictionary<SimulationMethod, SimulationPrefixSummary> summaries;
        /// <summary>
        /// One accumulator per method, tied to a specific result instance. EnsureBindings compares
        /// that instance by reference to decide whether this prefix state can be kept.
        /// </summary>
        private readonly Dictionary<SimulationMethod, SimulationPrefixSummaryAccumulator> accumulators;
        private readonly Dictionary<SimulationMethod, SummaryRowBinding> rowBindings;
        /// <summary>
        /// Methods whose rows should be shown. The constructor fills it with every method, so all
        /// rows start visible until display settings are applied.
        /// </summary>
        private readonly HashSet<SimulationMethod> visibleMethods;
        public int RowCount => summaries.Count;
        public int VisibleRowCount => visibleMethods.Count;
        public SimulationUiTheme Theme { get; private set; } = SimulationUiTheme.Dark;

        public SimulationSummaryTableView()
        {
            // The table ignores pointer picking itself, and CreateCell does the same for every
            // label.
            pickingMode = PickingMode.Ignore;
            AddToClassList("simulation-summary-table");
            summaries = new Dictionary<SimulationMethod, SimulationPrefixSummary>();
            accumulators = new Dictionary<SimulationMethod, SimulationPrefixSummaryAccumulator>();
            rowBindings = new Dictionary<SimulationMethod, SummaryRowBinding>();
            visibleMethods = new HashSet<SimulationMethod>();

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                visibleMethods.Add(method);
            }
        }

        public void ApplyTheme(SimulationUiTheme theme)
        {
            // Validation runs before assignment, so an invalid theme throws and leaves the stored
            // Theme and row colors unchanged.
            SimulationUiThemePalette.ValidateTheme(theme);
            Theme = theme;
            foreach (SummaryRowBinding binding in rowBindings.Values)
            {
                binding.ApplyTheme(theme);
            }
        }

        public void ApplyDisplaySettings(SimulationDisplaySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // The set is replaced, not merged. Methods missing from the settings are hidden even
            // if they were visible before.
            visibleMethods.Clear();
            foreach (SimulationMethod method in settings.AnalysisMethodsInDisplayOrder)
            {
                visibleMethods.Add(method);
            }

            // If no rows exist yet, this does nothing. The stored set is applied later, when
            // EnsureBindings builds the rows.
            ApplyRowVisibility();
        }

        public bool IsMethodVisible(SimulationMethod method)
        {
            return visibleMethods.Contains(method);
        }

        public void UpdateResults(
            IReadOnlyList<SimulationResult> results,
            int currentStepIndex,
            int finalStepIndex)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            // This must run first. It guarantees an accumulator and a binding exist for every
            // display-order method, so the dictionary indexers below cannot miss, and it throws if
            // any method has no result.
            EnsureBindings(results);

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                SimulationPrefixSummary summary =
                    accumulators[method].GetSummary(currentStepIndex, finalStepIndex);
                summaries[method] = summary;
                rowBindings[method].Update(summary);
            }
        }

        public SimulationPrefixSummary GetSummary(SimulationMethod method)
        {
            if (!summaries.TryGetValue(method, out SimulationPrefixSummary summary))
            {
                throw new InvalidOperationException(
                    "The summary table has not received this method yet.");
            }

            return summary;
        }

        /// <summary>
        /// Reads the count kept by the method's accumulator. A rebuild replaces the accumulator
        /// with a new one, so the count is tied to the current result instance.
        /// </summary>
        public long GetSampleVisitCount(SimulationMethod method)
        {
            if (!accumulators.TryGetValue(method, out SimulationPrefixSummaryAccumulator accumulator))
            {
                throw new InvalidOperationException(
                    "The summary table has not received this method yet.");
            }

            return accumulator.SampleVisitCount;
        }

        private void EnsureBindings(IReadOnlyList<SimulationResult> results)
        {
            // Reuse requires a full set of accumulators, and each one must wrap exactly the same
            // result object now supplied. One new or missing result forces a complete rebuild. For
            // example, passing freshly created result objects with equal contents still rebuilds.
            bool canReusePrefixState = accumulators.Count
                                       == SimulationMethodPresentation.MethodsInDisplayOrder.Count;
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                SimulationResult result = FindResult(results, method);
                if (!accumulators.TryGetValue(method, out SimulationPrefixSummaryAccumulator accumulator)
                    || !ReferenceEquals(accumulator.Result, result))
                {
                    canReusePrefixState = false;
                }
            }

            if (canReusePrefixState)
            {
                return;
            }

            // A rebuild removes all child elements, including the old header, and discards every
            // accumulator, so prefix state starts over with the new results.
            Clear();
            summaries.Clear();
            accumulators.Clear();
            rowBindings.Clear();

            VisualElement header = CreateHeaderRow();
            Add(header);

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                SimulationResult result = FindResult(results, method);
                var accumulator = new SimulationPrefixSummaryAccumulator(result);
                // New rows take the current Theme, so a theme applied before the first update
                // still colors the method labels.
                var binding = new SummaryRowBinding(method, Theme);
                accumulators.Add(method, accumulator);
                rowBindings.Add(method, binding);
                Add(binding.Root);
            }

            // Reapplies the stored visibility set to the freshly created rows.
            ApplyRowVisibility();
        }

        private void ApplyRowVisibility()
        {
            foreach (KeyValuePair<SimulationMethod, SummaryRowBinding> entry in rowBindings)
            {
                entry.Value.Root.style.display = visibleMethods.Contains(entry.Key)
                    ? DisplayStyle.Flex
                    : DisplayStyle.None;
            }
        }

        private static VisualElement CreateHeaderRow()
        {
            var row = new VisualElement();
            row.AddToClassList("summary-row");
            row.AddToClassList("summary-header-row");
            row.Add(CreateCell("Method", "summary-method-cell"));
            row.Add(CreateCell("Max |e_x|", "summary-number-cell"));
            row.Add(CreateCell("RMSE", "summary-number-cell"));
            row.Add(CreateCell("Max |dE|", "summary-number-cell"));
            row.Add(CreateCell("Steps", "summary-step-cell"));
            row.Add(CreateCell("Status", "summary-status-cell"));
            return row;
        }

        private static Label CreateCell(string text, string className)
        {
            var label = new Label(text) { pickingMode = PickingMode.Ignore };
            label.AddToClassList("summary-cell");
            label.AddToClassList(className);
            return label;
        }

        private static string FormatStatus(SimulationSummaryStatus status)
        {
            switch (status)
            {
                case SimulationSummaryStatus.Ready:
                    return "Ready";
                case SimulationSummaryStatus.Running:
                    return "Running";
                case SimulationSummaryStatus.StoppedEarly:
                    return "Stopped";
                case SimulationSummaryStatus.Completed:
                    return "Completed";
                default:
                    // Any enum value without a case, such as an undefined cast integer, throws
                    // instead of showing blank text.
                    throw new ArgumentOutOfRangeException(nameof(status));
            }
        }

        private static SimulationResult FindResult(
            IReadOnlyList<SimulationResult> results,
            SimulationMethod method)
        {
            // Returns the first non-null result whose method matches. Null entries are skipped,
            // and later duplicates for the same method are ignored.
            foreach (SimulationResult result in results)
            {
                if (result != null && result.Method == method)
                {
                    return result;
                }
            }

            // Every display-order method must have a result. One missing method makes the whole
            // update fail before any row changes.
            throw new ArgumentException(
                "Summary results must contain " + SimulationMethodPresentation.GetDisplayName(method) + ".",
                nameof(results));
        }

        /// <summary>
        /// Holds the six labels of one method's row, so updates can set their text in place instead
        /// of rebuilding the row.
        /// </summary>
        private sealed class SummaryRowBinding
        {
            private readonly SimulationMethod method;
            private readonly Label methodLabel;
            private readonly Label maximumPositionErrorLabel;
            private readonly Label rootMeanSquareErrorLabel;
            private readonly Label maximumEnergyErrorLabel;
            private readonly Label completedStepsLabel;
            private readonly Label statusLabel;
            /// <summary>
            /// Remembers which status style class is currently on the status label, so the next
            /// update can remove it.
            /// </summary>
            private string statusClassName;

            public VisualElement Root { get; }

            public SummaryRowBinding(SimulationMethod method, SimulationUiTheme theme)
            {
                this.method = method;
                Root = new VisualElement();
                Root.AddToClassList("summary-row");
                methodLabel = CreateCell(
                    SimulationMethodPresentation.GetDisplayName(method),
                    "summary-method-cell");
                // This can run before the other labels are created because ApplyTheme touches only
                // methodLabel, which is already assigned.
                ApplyTheme(theme);
                maximumPositionErrorLabel = CreateCell(string.Empty, "summary-number-cell");
                rootMeanSquareErrorLabel = CreateCell(string.Empty, "summary-number-cell");
                maximumEnergyErrorLabel = CreateCell(string.Empty, "summary-number-cell");
                completedStepsLabel = CreateCell(string.Empty, "summary-step-cell");
                statusLabel = CreateCell(string.Empty, "summary-status-cell");

                Root.Add(methodLabel);
                Root.Add(maximumPositionErrorLabel);
                Root.Add(rootMeanSquareErrorLabel);
                Root.Add(maximumEnergyErrorLabel);
                Root.Add(completedStepsLabel);
                Root.Add(statusLabel);
            }

            public void ApplyTheme(SimulationUiTheme theme)
            {
                methodLabel.style.color = SimulationMethodPresentation.GetAccentColor(method, theme);
            }

            public void Update(SimulationPrefixSummary summary)
            {
                maximumPositionErrorLabel.text =
                    SimulationMethodPresentation.FormatPositionError(summary.MaxPositionError);
                rootMeanSquareErrorLabel.text =
                    SimulationMethodPresentation.FormatPositionError(
                        summary.RootMeanSquarePositionError);
                maximumEnergyErrorLabel.text =
                    SimulationMethodPresentation.FormatAbsoluteEnergyErrorPercent(
                        summary.MaxAbsoluteEnergyErrorPercent);
                completedStepsLabel.text = summary.CompletedSteps.ToString(CultureInfo.InvariantCulture);
                statusLabel.text = FormatStatus(summary.Status);

                // Removing the previous class keeps exactly one status class on the label. On the
                // first update there is none to remove.
                if (!string.IsNullOrEmpty(statusClassName))
                {
                    statusLabel.RemoveFromClassList(statusClassName);
                }

                // The class comes from the enum name, not the display text. For example,
                // StoppedEarly gives "summary-status-stoppedearly" while the label reads
                // "Stopped".
                statusClassName = "summary-status-" + summary.Status.ToString().ToLowerInvariant();
                statusLabel.AddToClassList(statusClassName);
            }
        }
    }
}
