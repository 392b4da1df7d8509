/*
 * Draws one error-history plot that compares the simulation methods on a shared axis: position
 * error on a log scale, or energy error on a symmetric linear scale. UpdateResults caches the
 * results in display order. It recomputes the shared value range only when the result instances
 * change, and it stores a per-method visible sample count from the current step.
 * ApplyDisplaySettings and ApplyTheme change which series and legend entries show and in what
 * colours. Each of these calls refreshes labels and requests a repaint, and DrawComparison then
 * draws the grid and each visible series from that cached state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonicOscillator.Core.Simulation;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class SimulationComparisonPlotView : VisualElement
    {
        private readonly Label rangeLabel;
        private readonly Label[] timeTickLabels;
        private readonly Label[] valueTickLabels;
        /// <summary>
        /// One legend label per known method; hidden methods keep their label with display set to
        /// None rather than being removed.
        /// </summary>
        private readonly Dictionary<SimulationMethod, Label> legendItems;
        /// <summary>
        /// Methods that are drawn and counted in the value range; starts with every known method
        /// and is replaced wholesale by ApplyDisplaySettings.
        /// </summary>
        private readonly HashSet<SimulationMethod> visibleMethods;
        /// <summary>
        /// Per-method count of leading samples to draw, rebuilt on each UpdateResults call; it is
        /// empty until the first call, so GetVisibleSampleCount throws before then.
        /// </summary>
        private readonly Dictionary<SimulationMethod, int> visibleSampleCounts;
        /// <summary>
        /// Results reordered into display order, one entry per method; null until the first
        /// UpdateResults, which DrawComparison and RecalculateValueRange check for.
        /// </summary>
        private IReadOnlyList<SimulationResult> results;
        /// <summary>
        /// End of the time axis passed to UpdateResults; zero until then, which
        /// RecalculateValueRange uses to skip the tick refresh.
        /// </summary>
        private double totalTime;
        /// <summary>
        /// Number of polygon sides used to approximate the round end marker.
        /// </summary>
        private const int MarkerSegmentCount = 12;

        public SimulationHistoryMetric Metric { get; }
        public int SeriesCount => results?.Count ?? 0;
        public int VisibleSeriesCount => visibleMethods.Count;
        public double ValueRange { get; private set; }
        public SimulationUiTheme Theme { get; private set; }

        public SimulationComparisonPlotView(SimulationHistoryMetric metric)
        {
            SimulationHistoryPlotScale.NormalizeValue(0d, 1d, metric);
            Metric = metric;
            Theme = SimulationUiTheme.Dark;
            pickingMode = PickingMode.Ignore;
            AddToClassList("simulation-comparison-plot");

            // Any metric other than PositionError gets the energy title, matching the linear scale
            // that GetValueTickValue gives it.
            Label title = new Label(metric == SimulationHistoryMetric.PositionError
                ? "POSITION ERROR |e_x| (m) - LOG SCALE"
                : "ENERGY ERROR dE (%) - LINEAR SCALE");
            title.pickingMode = PickingMode.Ignore;
            title.AddToClassList("comparison-plot-title");
            Add(title);

            rangeLabel = new Label();
            rangeLabel.pickingMode = PickingMode.Ignore;
            rangeLabel.AddToClassList("comparison-plot-range");
            Add(rangeLabel);

            VisualElement legend = new VisualElement();
            legend.pickingMode = PickingMode.Ignore;
            legend.AddToClassList("comparison-plot-legend");
            legendItems = new Dictionary<SimulationMethod, Label>();
            visibleMethods = new HashSet<SimulationMethod>();
            // Every known method gets a legend item and starts visible, so the plot shows all
            // methods until ApplyDisplaySettings narrows them.
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                Label item = new Label("- " + SimulationMethodPresentation.GetDisplayName(method));
                item.pickingMode = PickingMode.Ignore;
                item.AddToClassList("comparison-legend-item");
                item.style.color = SimulationMethodPresentation.GetAccentColor(method);
                legendItems.Add(method, item);
                visibleMethods.Add(method);
                legend.Add(item);
            }
            Add(legend);

            timeTickLabels = new Label[SimulationAxisTicks.TickCount];
            VisualElement timeTickLayer = CreateTickLayer("comparison-time-tick-layer");
            valueTickLabels = new Label[SimulationAxisTicks.TickCount];
            VisualElement valueTickLayer = CreateTickLayer("comparison-value-tick-layer");
            // Each tick label is positioned once here; later updates only rewrite its text in
            // UpdateAxisTickLabels.
            for (int tickIndex = 0; tickIndex < SimulationAxisTicks.TickCount; tickIndex++)
            {
                Label timeTick = CreateTickLabel("comparison-time-tick-" + tickIndex, "comparison-time-tick-label");
                PositionHorizontalTick(timeTick, tickIndex);
                timeTickLabels[tickIndex] = timeTick;
                timeTickLayer.Add(timeTick);

                Label valueTick = CreateTickLabel("comparison-value-tick-" + tickIndex, "comparison-value-tick-label");
                PositionVerticalTick(valueTick, tickIndex);
                valueTickLabels[tickIndex] = valueTick;
                valueTickLayer.Add(valueTick);
            }
            Add(timeTickLayer);
            Add(valueTickLayer);

            Label timeAxisLabel = new Label("t (s)");
            timeAxisLabel.pickingMode = PickingMode.Ignore;
            timeAxisLabel.AddToClassList("comparison-time-axis-label");
            Add(timeAxisLabel);

            visibleSampleCounts = new Dictionary<SimulationMethod, int>();
            // DrawComparison runs whenever Unity regenerates this element's mesh, which
            // MarkDirtyRepaint requests.
            generateVisualContent += DrawComparison;
            // Initial range of 1e-3 for position error or 1e-2 for energy error, shown until
            // RecalculateValueRange replaces it once results arrive.
            ValueRange = metric == SimulationHistoryMetric.PositionError ? 1e-3d : 1e-2d;
            UpdateRangeLabel();
        }

        public double GetTimeTickValue(int tickIndex)
        {
            // Linear ticks across 0..totalTime, so every time tick reads 0 until UpdateResults
            // supplies a span.
            return SimulationAxisTicks.GetLinearTick(0d, totalTime, tickIndex);
        }

        public double GetValueTickValue(int tickIndex)
        {
            if (Metric == SimulationHistoryMetric.PositionError)
            {
                // The upper bound is clamped to at least one decade above the 1e-6 floor, so a zero
                // or tiny range still gives the log tick call a bounded span instead of a collapsed
                // or reversed one.
                double range = Math.Max(ValueRange, SimulationHistoryPlotScale.MinimumLogRange);
                return SimulationAxisTicks.GetLogarithmicTick(SimulationHistoryPlotScale.MinimumPositionError, range, tickIndex);
            }

            // The energy axis is symmetric around zero, from -ValueRange to +ValueRange, so its
            // middle grid line is the zero reference.
            return SimulationAxisTicks.GetLinearTick(-ValueRange, ValueRange, tickIndex);
        }

        public void ApplyTheme(SimulationUiTheme theme)
        {
            // Validation runs before Theme is assigned, so a rejected theme leaves the previous
            // theme and legend colours in place.
            SimulationUiThemePalette.ValidateTheme(theme);
            Theme = theme;

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                // Series colours are not stored; DrawSeries reads Theme on the next repaint, so
                // only the legend needs recolouring here.
                legendItems[method].style.color = SimulationMethodPresentation.GetAccentColor(method, theme);
            }

            MarkDirtyRepaint();
        }

        public void ApplyDisplaySettings(SimulationDisplaySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The previous selection is replaced, not merged; the settings object already
            // guarantees at least one known analysis method.
            visibleMethods.Clear();
            foreach (SimulationMethod method in settings.AnalysisMethodsInDisplayOrder)
            {
                visibleMethods.Add(method);
            }

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                legendItems[method].style.display = visibleMethods.Contains(method)
                    ? DisplayStyle.Flex
                    : DisplayStyle.None;
            }

            // The shared range is computed from visible series only, so hiding a method with a
            // large error can shrink the axis.
            RecalculateValueRange();
            MarkDirtyRepaint();
        }

        public bool IsMethodVisible(SimulationMethod method)
        {
            return visibleMethods.Contains(method);
        }

        public void UpdateResults(IReadOnlyList<SimulationResult> results, int currentStepIndex, double totalTime)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            SimulationHistoryPlotScale.NormalizeTime(0d, totalTime);
            this.totalTime = totalTime;
            // When the same result objects arrive again, as when only currentStepIndex advances,
            // reordering and range recalculation are skipped and only the visible counts below
            // change.
            if (!ContainsSameResultInstances(results))
            {
                List<SimulationResult> orderedResults = new List<SimulationResult>();
                foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
                {
                    // FindResult throws if a known method is missing, so callers must pass a
                    // result for every method, including hidden ones.
                    orderedResults.Add(FindResult(results, method));
                }

                this.results = orderedResults.AsReadOnly();
                RecalculateValueRange();
            }

            // Counts are rebuilt for every cached result, hidden or not; keys cannot collide
            // because each cached entry was found for a distinct method.
            visibleSampleCounts.Clear();
            foreach (SimulationResult result in this.results)
            {
                visibleSampleCounts.Add(
                    result.Method,
                    SimulationHistoryPlotScale.CalculateVisibleSampleCount(
                        currentStepIndex,
                        result.Samples.Count));
            }
            // Ticks are refreshed even when the range is unchanged, because totalTime may have
            // changed.
            UpdateAxisTickLabels();
            MarkDirtyRepaint();
        }

        public int GetVisibleSampleCount(SimulationMethod method)
        {
            if (!visibleSampleCounts.TryGetValue(method, out int count))
            {
                throw new InvalidOperationException("The comparison plot has not received this method yet.");
            }

            return count;
        }

        public double GetCurrentValue(SimulationMethod method)
        {
            if (results == null)
            {
                throw new InvalidOperationException("The comparison plot has no results yet.");
            }

            SimulationResult result = FindResult(results, method);
            int visibleCount = GetVisibleSampleCount(method);
            // Reads the last sample inside the visible prefix, which is the series value at the
            // current step.
            return SimulationHistoryPlotScale.GetMetricValue(result.Samples[visibleCount - 1], Metric);
        }

        private void UpdateRangeLabel()
        {
            // InvariantCulture keeps a dot as the decimal separator; with ValueRange 0.00125 the
            // position label ends in 1.25e-3, and an energy range of 0.5 reads +/- 0.5%.
            rangeLabel.text = Metric == SimulationHistoryMetric.PositionError
                ? string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0e+0} .. {1:0.###e+0}",
                    SimulationHistoryPlotScale.MinimumPositionError,
                    ValueRange)
                : string.Format(
                    CultureInfo.InvariantCulture,
                    "+/- {0:0.###}%",
                    ValueRange);
        }

        private void UpdateAxisTickLabels()
        {
            for (int tickIndex = 0; tickIndex < SimulationAxisTicks.TickCount; tickIndex++)
            {
                // Both rows are rewritten in the same pass, so time and value ticks always come
                // from the same update.
                timeTickLabels[tickIndex].text = SimulationAxisTicks.FormatTick(GetTimeTickValue(tickIndex));
                valueTickLabels[tickIndex].text = SimulationAxisTicks.FormatTick(GetValueTickValue(tickIndex));
            }
        }

        private void DrawComparison(MeshGenerationContext context)
        {
            Rect rect = contentRect;
            // Below 180 x 120 pixels, or before any results exist, nothing is drawn and only the
            // labels remain.
            if (results == null || rect.width < 180f || rect.height < 120f)
            {
                return;
            }

            const float standardGridLeft = 52f;
            const float standardGridRight = 12f;
            const float standardGridBottom = 30f;
            // Heights from 120 up to 180 use narrow margins; for example, a 400 x 150 rect is
            // compact, so the grid spans x 10..390 and y 57..138, while at 400 x 300 it spans x
            // 52..388 and y 57..270.
            bool compactLayout = rect.height < 180f;
            const float compactGridLeft = 10f;
            const float compactGridRight = 10f;
            const float compactGridBottom = 12f;

            float gridLeft = compactLayout ? compactGridLeft : standardGridLeft;
            float gridRight = rect.width - (compactLayout ? compactGridRight : standardGridRight);
            float gridBottom = rect.height - (compactLayout ? compactGridBottom : standardGridBottom);

            Painter2D painter = context.painter2D;
            // The same top edge of 57 is passed to the grid and to every series, so the curves
            // share the grid's vertical extent.
            DrawGrid(painter, gridLeft, gridRight, 57f, gridBottom);

            foreach (SimulationResult result in results)
            {
                if (!visibleMethods.Contains(result.Method))
                {
                    continue;
                }

                DrawSeries(
                    painter,
                    result,
                    visibleSampleCounts[result.Method],
                    visibleMethods.Count,
                    gridLeft,
                    gridRight,
                    57f,
                    gridBottom);
            }
        }

        private void DrawSeries(
            Painter2D painter,
            SimulationResult result,
            int visibleSampleCount,
            int visibleSeriesCount,
            float left,
            float right,
            float top,
            float bottom)
        {
            Color accent = SimulationMethodPresentation.GetAccentColor(result.Method, Theme);
            painter.strokeColor = accent;
            painter.lineWidth = 1.8f;
            painter.BeginPath();

            Vector2 endpoint = Vector2.zero;
            // The stride depends on the full sample count and the plot width, not on the visible
            // count, so it stays the same while the series grows step by step.
            int sourceStride = SimulationPlotSampling.CalculateStableSourceStride(
                result.Samples.Count,
                right - left,
                visibleSeriesCount);
            int renderedPointCount = SimulationPlotSampling.CalculateStableRenderedPointCount(
                visibleSampleCount,
                sourceStride);
            for (int plotIndex = 0; plotIndex < renderedPointCount; plotIndex++)
            {
                int sampleIndex = SimulationPlotSampling.GetStableSourceIndex(
                    plotIndex,
                    visibleSampleCount,
                    sourceStride);
                SimulationSample sample = result.Samples[sampleIndex];
                double time = SimulationHistoryPlotScale.NormalizeTime(sample.State.Time, totalTime);
                double value = SimulationHistoryPlotScale.NormalizeComparisonValue(
                    SimulationHistoryPlotScale.GetMetricValue(sample, Metric),
                    ValueRange,
                    Metric);
                // Mathf.Lerp clamps its factor to 0..1, so values outside the normalized range
                // stick to the grid edges; value 0 maps to bottom and 1 to top because screen y
                // grows downward.
                Vector2 point = new Vector2(Mathf.Lerp(left, right, (float)time), Mathf.Lerp(bottom, top, (float)value));
                // The first point starts the path and later ones extend it, so the whole series is
                // stroked once as a single polyline.
                if (plotIndex == 0)
                {
                    painter.MoveTo(point);
                }
                else
                {
                    painter.LineTo(point);
                }

                endpoint = point;
            }

            painter.Stroke();
            // The filled marker sits on the last rendered point, or on the element origin if none
            // was rendered.
            DrawMarker(painter, endpoint, accent);
        }

        private void RecalculateValueRange()
        {
            if (results == null)
            {
                return;
            }

            // Hidden series are left out so they cannot stretch the shared range.
            List<SimulationResult> visibleResults = new List<SimulationResult>();
            foreach (SimulationResult result in results)
            {
                if (visibleMethods.Contains(result.Method))
                {
                    visibleResults.Add(result);
                }
            }

            ValueRange = SimulationHistoryPlotScale.CalculateSharedValueRange(visibleResults, Metric);
            UpdateRangeLabel();
            // Time ticks need a positive span; UpdateResults refreshes all ticks itself after it
            // sets totalTime.
            if (totalTime > 0d)
            {
                UpdateAxisTickLabels();
            }
        }

        private void DrawGrid(Painter2D painter, float left, float right, float top, float bottom)
        {
            painter.lineWidth = 1f;
            // Five lines per direction at quarter steps; with top 57 and bottom 137 the horizontal
            // lines fall at y 57, 77, 97, 117 and 137.
            for (int i = 0; i < 5; i++)
            {
                float v = i / 4f;
                float y = Mathf.Lerp(top, bottom, v);
                bool isAnalyticReference = Metric == SimulationHistoryMetric.EnergyErrorPercent && i == 2;
                painter.strokeColor = SimulationUiThemePalette.GetGridLineColor(Theme, isAnalyticReference);
                painter.BeginPath();
                painter.MoveTo(new Vector2(left, y));
                painter.LineTo(new Vector2(right, y));
                painter.Stroke();

                float x = Mathf.Lerp(left, right, v);
                painter.strokeColor = SimulationUiThemePalette.GetGridLineColor(Theme, i == 0);
                painter.BeginPath();
                painter.MoveTo(new Vector2(x, top));
                painter.LineTo(new Vector2(x, bottom));
                painter.Stroke();
            }
        }

        private static VisualElement CreateTickLayer(string className)
        {
            VisualElement layer = new VisualElement { pickingMode = PickingMode.Ignore };
            layer.AddToClassList(className);
            return layer;
        }

        private static Label CreateTickLabel(string name, string className)
        {
            Label label = new Label { name = name, pickingMode = PickingMode.Ignore };
            label.AddToClassList(className);
            return label;
        }

        private static void PositionHorizontalTick(Label label, int tickIndex)
        {
            // The first and last labels are pinned to the layer edges so they stay inside it; the
            // inner labels sit at 25, 50 and 75 percent, shifted 27 px left toward their grid
            // line.
            if (tickIndex == 0)
            {
                label.style.left = 0f;
            }
            else if (tickIndex == 4)
            {
                label.style.right = 0f;
            }
            else
            {
                label.style.left = Length.Percent(100f * tickIndex / 4f);
                label.style.marginLeft = -27f;
            }
        }

        private static void PositionVerticalTick(Label label, int tickIndex)
        {
            float v = tickIndex / 4f;
            // The position is inverted so tick 0 sits at the bottom and tick 4 at the top,
            // matching values that grow upward; the -8 px margin pulls each label up across its
            // line.
            float y = 1f - v;
            label.style.top = Length.Percent(100f * y);
            label.style.marginTop = -8f;
        }

        private static void DrawMarker(Painter2D painter, Vector2 center, Color color)
        {
            painter.fillColor = color;
            painter.BeginPath();
            for (int i = 0; i < MarkerSegmentCount; i++)
            {
                // Twelve vertices spaced 30 degrees apart on a 2.8 px radius, closed and filled to
                // approximate a dot.
                float angle = Mathf.PI * 2f * i / MarkerSegmentCount;
                Vector2 p = new Vector2(
                    center.x + Mathf.Cos(angle) * 2.8f,
                    center.y + Mathf.Sin(angle) * 2.8f);
                if (i == 0)
                {
                    painter.MoveTo(p);
                }
                else
                {
                    painter.LineTo(p);
                }
            }
            painter.ClosePath();
            painter.Fill();
        }

        private static SimulationResult FindResult(
            IReadOnlyList<SimulationResult> results,
            SimulationMethod method)
        {
            foreach (SimulationResult result in results)
            {
                // Null entries are skipped, and if a method appears twice the first matching entry
                // wins.
                if (result != null && result.Method == method)
                {
                    return result;
                }
            }

            throw new ArgumentException(
                "Analysis results must contain " + SimulationMethodPresentation.GetDisplayName(method) + ".",
                "results");
        }

        private bool ContainsSameResultInstances(IReadOnlyList<SimulationResult> incomingResults)
        {
            // Starts false when nothing is cached, but the loop still runs, so FindResult checks
            // the incoming list the same way in both cases.
            bool sameInstances = results != null;
            int orderedIndex = 0;
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                SimulationResult incomingResult = FindResult(incomingResults, method);
                // Compares by reference, slot by slot, in display order; a new object with equal
                // contents still counts as a change and triggers a rebuild.
                if (results == null || orderedIndex >= results.Count || !ReferenceEquals(results[orderedIndex], incomingResult))
                {
                    sameInstances = false;
                }

                orderedIndex++;
            }

            // The count check rejects a cached list longer than the known method list.
            return sameInstances && results.Count == orderedIndex;
        }
    }
}
