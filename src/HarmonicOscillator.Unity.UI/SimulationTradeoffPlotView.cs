/*
 * Draws a log-log chart of benchmark cost against error for each simulation method as a UI Toolkit
 * element, with the Pareto frontier drawn over it. UpdateStudy, SetMetrics and
 * ApplyDisplaySettings each end in RebuildPlotPoints. That method filters the study's points into
 * plotPoints, derives paretoPoints, pads the axis ranges and fills the tick labels, in that order,
 * then requests a repaint. ApplyTheme and ClearStudy only request a repaint. DrawPlot is hooked to
 * generateVisualContent and only reads this cached state, so nothing is recomputed while painting.
 */
using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Performance;
using HarmonicOscillator.Core.Simulation;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Child labels carry all text: title, range summary, legend, ticks and axis captions. The
    /// grid, curves and markers are painted through Painter2D.
    /// </summary>
    public sealed class SimulationTradeoffPlotView : VisualElement
    {
        /// <summary>
        /// One plotted benchmark point whose cost and error were read under the current metrics and
        /// have passed the filters; the error may have been raised to MinimumPositivePlotValue.
        /// Source keeps the method so points can be grouped into curves.
        /// </summary>
        private readonly struct PlotPoint
        {
            public SimulationBenchmarkPoint Source { get; }
            public double Cost { get; }
            public double Error { get; }

            public PlotPoint(
                SimulationBenchmarkPoint source,
                double cost,
                double error)
            {
                Source = source;
                Cost = cost;
                Error = error;
            }
        }

        /// <summary>
        /// Floor for errors, so that a zero error, which has no logarithm, still plots: an error of
        /// 0 becomes 1e-16, which is log10 = -16. It is also the lower error bound used when no
        /// points remain.
        /// </summary>
        private const double MinimumPositivePlotValue = 1.0e-16;
        /// <summary>
        /// Number of polygon vertices used to approximate each circular marker.
        /// </summary>
        private const int MarkerSegmentCount = 14;

        private readonly Label rangeLabel;
        private readonly Label horizontalAxisLabel;
        private readonly Label verticalAxisLabel;
        private readonly Label[] horizontalTickLabels;
        private readonly Label[] verticalTickLabels;
        /// <summary>
        /// One legend label per method except Exact, kept so that ApplyDisplaySettings can hide it
        /// and ApplyTheme can recolour it.
        /// </summary>
        private readonly Dictionary<SimulationMethod, Label> legendItems;
        /// <summary>
        /// Methods whose points are plotted. It starts as every legend method and
        /// ApplyDisplaySettings replaces it wholesale.
        /// </summary>
        private readonly HashSet<SimulationMethod> visibleMethods;
        private readonly List<PlotPoint> plotPoints;
        /// <summary>
        /// Non-dominated subset of plotPoints, sorted by ascending cost so it can be stroked as one
        /// polyline.
        /// </summary>
        private readonly List<PlotPoint> paretoPoints;

        private SimulationBenchmarkStudy study;
        /// <summary>
        /// Padded axis bounds written by CalculateRanges. They are always positive, so their
        /// logarithms exist, and DrawPlot reads them only while plotPoints is non-empty.
        /// </summary>
        private double minimumCost;
        private double maximumCost;
        private double minimumError;
        private double maximumError;

        public SimulationBenchmarkCostMetric CostMetric { get; private set; }

        public SimulationBenchmarkErrorMetric ErrorMetric { get; private set; }

        public SimulationUiTheme Theme { get; private set; }

        public int PointCount => plotPoints.Count;

        public int ParetoPointCount => paretoPoints.Count;

        /// <summary>
        /// Child labels are built first because UpdateAxisCaptions needs both axis labels and
        /// ClearTickLabels needs both tick arrays, which is why those calls come at the end.
        /// </summary>
        public SimulationTradeoffPlotView()
        {
            Theme = SimulationUiTheme.Dark;
            CostMetric = SimulationBenchmarkCostMetric.MedianKernelMilliseconds;
            ErrorMetric = SimulationBenchmarkErrorMetric.RootMeanSquarePositionError;
            // With picking ignored, the element itself is never the target of pointer events.
            pickingMode = PickingMode.Ignore;
            AddToClassList("simulation-tradeoff-plot");

            Label title = new Label(
                "ACCURACY-COMPUTATIONAL COST — LOG-LOG");
            title.AddToClassList("tradeoff-plot-title");
            Add(title);

            rangeLabel = new Label(
                "Run the performance study to create the trade-off curves.");
            rangeLabel.AddToClassList("tradeoff-plot-range");
            Add(rangeLabel);

            VisualElement legend = new VisualElement();
            legend.AddToClassList("tradeoff-plot-legend");

            legendItems = new Dictionary<SimulationMethod, Label>();
            visibleMethods = new HashSet<SimulationMethod>();

            foreach (SimulationMethod method in
                     SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                // Exact is never given a legend entry or a curve, so it is also excluded in
                // ApplyDisplaySettings, RebuildPlotPoints and DrawMethodCurves.
                if (method == SimulationMethod.Exact)
                {
                    continue;
                }

                Label item = new Label(
                    "- " + SimulationMethodPresentation.GetDisplayName(method));
                item.AddToClassList("tradeoff-legend-item");
                item.style.color = SimulationMethodPresentation.GetAccentColor(method);
                legendItems.Add(method, item);
                visibleMethods.Add(method);
                legend.Add(item);
            }

            // Named so that ApplyTheme can find it again with Q<Label>, since no field holds it.
            Label paretoLegendItem = new Label("- Pareto frontier");
            paretoLegendItem.name = "tradeoff-pareto-legend";
            paretoLegendItem.AddToClassList("tradeoff-legend-item");
            paretoLegendItem.style.color =
                SimulationUiThemePalette.GetParetoFrontierColor(Theme);
            legend.Add(paretoLegendItem);
            Add(legend);

            // One label per SimulationAxisTicks tick. DrawGrid and the Position*Tick methods place
            // the five ticks at fixed quarters, so changing the count means changing them too.
            horizontalTickLabels = new Label[SimulationAxisTicks.TickCount];
            VisualElement horizontalTickLayer =
                CreateTickLayer("tradeoff-horizontal-tick-layer");
            for (int tickIndex = 0;
                 tickIndex < horizontalTickLabels.Length;
                 tickIndex++)
            {
                Label label = CreateTickLabel(
                    "tradeoff-horizontal-tick-" + tickIndex,
                    "tradeoff-horizontal-tick-label");
                // Tick positions are fixed once here; only their text changes later.
                PositionHorizontalTick(label, tickIndex);
                horizontalTickLabels[tickIndex] = label;
                horizontalTickLayer.Add(label);
            }
            Add(horizontalTickLayer);

            verticalTickLabels = new Label[SimulationAxisTicks.TickCount];
            VisualElement verticalTickLayer =
                CreateTickLayer("tradeoff-vertical-tick-layer");
            for (int tickIndex = 0;
                 tickIndex < verticalTickLabels.Length;
                 tickIndex++)
            {
                Label label = CreateTickLabel(
                    "tradeoff-vertical-tick-" + tickIndex,
                    "tradeoff-vertical-tick-label");
                PositionVerticalTick(label, tickIndex);
                verticalTickLabels[tickIndex] = label;
                verticalTickLayer.Add(label);
            }
            Add(verticalTickLayer);

            horizontalAxisLabel = new Label();
            horizontalAxisLabel.AddToClassList(
                "tradeoff-horizontal-axis-label");
            Add(horizontalAxisLabel);

            verticalAxisLabel = new Label();
            verticalAxisLabel.AddToClassList(
                "tradeoff-vertical-axis-label");
            Add(verticalAxisLabel);

            plotPoints = new List<PlotPoint>();
            paretoPoints = new List<PlotPoint>();
            UpdateAxisCaptions();
            ClearTickLabels();
            // From here on DrawPlot runs after every MarkDirtyRepaint, and it draws nothing until
            // points exist.
            generateVisualContent += DrawPlot;
        }

        /// <summary>
        /// Replaces the study and both metrics together. An unknown metric makes UpdateAxisCaptions
        /// throw after the fields are assigned but before the points are rebuilt. A null study
        /// clears the plot but leaves rangeLabel's text as it was.
        /// </summary>
        public void UpdateStudy(
            SimulationBenchmarkStudy incomingStudy,
            SimulationBenchmarkCostMetric costMetric,
            SimulationBenchmarkErrorMetric errorMetric)
        {
            study = incomingStudy;
            CostMetric = costMetric;
            ErrorMetric = errorMetric;
            UpdateAxisCaptions();
            RebuildPlotPoints();
        }

        /// <summary>
        /// Keeps the current study and re-reads its points under the new metrics; with no study
        /// this just clears the plot.
        /// </summary>
        public void SetMetrics(
            SimulationBenchmarkCostMetric costMetric,
            SimulationBenchmarkErrorMetric errorMetric)
        {
            CostMetric = costMetric;
            ErrorMetric = errorMetric;
            UpdateAxisCaptions();
            RebuildPlotPoints();
        }

        /// <summary>
        /// Methods missing from settings become hidden. Duplicates collapse in the set, and Exact
        /// is dropped even when listed.
        /// </summary>
        public void ApplyDisplaySettings(
            SimulationDisplaySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            visibleMethods.Clear();

            foreach (SimulationMethod method in
                     settings.AnalysisMethodsInDisplayOrder)
            {
                if (method != SimulationMethod.Exact)
                {
                    visibleMethods.Add(method);
                }
            }

            foreach (KeyValuePair<SimulationMethod, Label> item in legendItems)
            {
                // DisplayStyle.None removes hidden legend items from the layout instead of leaving
                // gaps.
                item.Value.style.display = visibleMethods.Contains(item.Key)
                    ? DisplayStyle.Flex
                    : DisplayStyle.None;
            }

            RebuildPlotPoints();
        }

        /// <summary>
        /// Only colours change, so no rebuild is needed; the repaint makes DrawPlot pick up the new
        /// Theme for the grid, curves and frontier. An invalid theme throws before anything is
        /// changed.
        /// </summary>
        public void ApplyTheme(SimulationUiTheme theme)
        {
            SimulationUiThemePalette.ValidateTheme(theme);
            Theme = theme;

            foreach (KeyValuePair<SimulationMethod, Label> item in legendItems)
            {
                item.Value.style.color =
                    SimulationMethodPresentation.GetAccentColor(
                        item.Key,
                        theme);
            }

            // Relies on the name given to this label in the constructor.
            Label paretoLegendItem = this.Q<Label>("tradeoff-pareto-legend");
            paretoLegendItem.style.color =
                SimulationUiThemePalette.GetParetoFrontierColor(theme);

            MarkDirtyRepaint();
        }

        /// <summary>
        /// Unlike UpdateStudy with null, this also restores the prompt text in rangeLabel.
        /// </summary>
        public void ClearStudy()
        {
            study = null;
            plotPoints.Clear();
            paretoPoints.Clear();
            rangeLabel.text = "Run the performance study to create the trade-off curves.";
            ClearTickLabels();
            MarkDirtyRepaint();
        }

        /// <summary>
        /// The step order matters. The Pareto set must exist before CalculateRanges writes its
        /// count into rangeLabel, and the ranges must exist before UpdateTickLabels reads them.
        /// </summary>
        private void RebuildPlotPoints()
        {
            plotPoints.Clear();
            paretoPoints.Clear();

            // With no study, rangeLabel keeps whatever text it already had.
            if (study == null)
            {
                ClearTickLabels();
                MarkDirtyRepaint();
                return;
            }

            foreach (SimulationBenchmarkPoint sourcePoint in study.Points)
            {
                if (sourcePoint.Method == SimulationMethod.Exact ||
                    !visibleMethods.Contains(sourcePoint.Method))
                {
                    continue;
                }

                // A cost that is zero, negative, NaN or infinite drops the point entirely, since
                // it has no place on a log axis.
                double cost = sourcePoint.GetCost(CostMetric);
                double error = sourcePoint.GetError(ErrorMetric);

                if (!IsPositiveFinite(cost))
                {
                    continue;
                }

                // Errors are clamped rather than dropped: 0 or a negative error becomes 1e-16.
                // Math.Max returns NaN for a NaN input and keeps infinity unchanged, so the check
                // below still drops those two cases.
                error = Math.Max(error, MinimumPositivePlotValue);

                if (!IsPositiveFinite(error))
                {
                    continue;
                }

                plotPoints.Add(new PlotPoint(
                                   sourcePoint,
                                   cost,
                                   error));
            }

            CalculateParetoFrontier();
            CalculateRanges();
            UpdateTickLabels();
            MarkDirtyRepaint();
        }

        /// <summary>
        /// Keeps each point that no other point dominates, meaning no other point is at least as
        /// cheap and at least as accurate while strictly better in one of the two. Example: of
        /// (cost 1, error 0.1), (2, 0.05) and (3, 0.2), the third is dominated by the first and
        /// dropped, while the other two stay. A point compared with itself, or with an identical
        /// point, fails the strictly-better test, so duplicates all remain. The check is pairwise
        /// and quadratic in the number of points.
        /// </summary>
        private void CalculateParetoFrontier()
        {
            foreach (PlotPoint candidate in plotPoints)
            {
                bool dominated = false;

                foreach (PlotPoint other in plotPoints)
                {
                    bool noWorse = other.Cost <= candidate.Cost &&
                                   other.Error <= candidate.Error;

                    bool better = other.Cost < candidate.Cost ||
                                  other.Error < candidate.Error;

                    if (noWorse && better)
                    {
                        dominated = true;
                        break;
                    }
                }

                if (!dominated)
                {
                    paretoPoints.Add(candidate);
                }
            }

            // Sorting by cost lets DrawParetoFrontier join the points left to right. Along this
            // order error never rises, and equal-cost frontier points also have equal error, so
            // the order among ties does not matter.
            paretoPoints.Sort(delegate (PlotPoint left, PlotPoint right)
            {
                return left.Cost.CompareTo(right.Cost);
            });
        }

        /// <summary>
        /// With no points, fixed fallback bounds keep every range positive; the tick and paint code
        /// skips drawing in that case anyway.
        /// </summary>
        private void CalculateRanges()
        {
            if (plotPoints.Count == 0)
            {
                minimumCost = 1.0e-6;
                maximumCost = 1.0;
                minimumError = MinimumPositivePlotValue;
                maximumError = 1.0;
                rangeLabel.text =
                    "No positive numerical points are visible for these metrics.";
                return;
            }

            // Starting from +infinity and 0 lets the first point set every bound, since all kept
            // values are positive.
            minimumCost = double.PositiveInfinity;
            maximumCost = 0.0;
            minimumError = double.PositiveInfinity;
            maximumError = 0.0;

            foreach (PlotPoint point in plotPoints)
            {
                minimumCost = Math.Min(minimumCost, point.Cost);
                maximumCost = Math.Max(maximumCost, point.Cost);
                minimumError = Math.Min(minimumError, point.Error);
                maximumError = Math.Max(maximumError, point.Error);
            }

            ExpandLogRange(ref minimumCost, ref maximumCost);
            ExpandLogRange(ref minimumError, ref maximumError);

            rangeLabel.text = "Lower-left is better | points=" +
                              plotPoints.Count +
                              " | Pareto=" +
                              paretoPoints.Count;
        }

        /// <summary>
        /// Works in log10 space so the padding is proportional on a log axis. A span under 0.2
        /// decades is widened to one full decade around its centre: a lone value of 0.01 (log -2)
        /// becomes 10^-2.5 to 10^-1.5, about 0.00316 to 0.0316. Otherwise 8% of the span is added
        /// at each end: 1e-3 to 1e-1 (span 2) becomes 10^-3.16 to 10^-0.84, about 6.9e-4 to 0.145.
        /// Either way the result has a nonzero span, so NormalizeLogarithmic never divides by zero.
        /// Both inputs must be positive.
        /// </summary>
        private static void ExpandLogRange(
            ref double minimum,
            ref double maximum)
        {
            double logMinimum = Math.Log10(minimum);
            double logMaximum = Math.Log10(maximum);
            double logSpan = logMaximum - logMinimum;

            if (logSpan < 0.2)
            {
                double logCenter = 0.5 * (logMinimum + logMaximum);
                logMinimum = logCenter - 0.5;
                logMaximum = logCenter + 0.5;
            }
            else
            {
                double padding = 0.08 * logSpan;
                logMinimum -= padding;
                logMaximum += padding;
            }

            minimum = Math.Pow(10.0, logMinimum);
            maximum = Math.Pow(10.0, logMaximum);
        }

        /// <summary>
        /// Tick values are derived from the padded ranges, so this must run after CalculateRanges.
        /// </summary>
        private void UpdateTickLabels()
        {
            if (plotPoints.Count == 0)
            {
                ClearTickLabels();
                return;
            }

            for (int tickIndex = 0;
                 tickIndex < SimulationAxisTicks.TickCount;
                 tickIndex++)
            {
                double costTick = SimulationAxisTicks.GetLogarithmicTick(
                    minimumCost,
                    maximumCost,
                    tickIndex);

                double errorTick = SimulationAxisTicks.GetLogarithmicTick(
                    minimumError,
                    maximumError,
                    tickIndex);

                horizontalTickLabels[tickIndex].text =
                    SimulationAxisTicks.FormatTick(costTick);

                verticalTickLabels[tickIndex].text =
                    SimulationAxisTicks.FormatTick(errorTick);
            }
        }

        /// <summary>
        /// Emptying the text keeps the labels in their fixed positions, ready for the next study.
        /// </summary>
        private void ClearTickLabels()
        {
            for (int tickIndex = 0;
                 tickIndex < SimulationAxisTicks.TickCount;
                 tickIndex++)
            {
                horizontalTickLabels[tickIndex].text = string.Empty;
                verticalTickLabels[tickIndex].text = string.Empty;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any metric value not listed here, so adding a new
        /// metric also needs a caption here.
        /// </summary>
        private void UpdateAxisCaptions()
        {
            switch (CostMetric)
            {
                case SimulationBenchmarkCostMetric.MedianKernelMilliseconds:
                    horizontalAxisLabel.text =
                        "Median kernel time (ms)";
                    break;

                case SimulationBenchmarkCostMetric.MedianFullRunMilliseconds:
                    horizontalAxisLabel.text =
                        "Median full-run time (ms)";
                    break;

                case SimulationBenchmarkCostMetric.AccelerationEvaluations:
                    horizontalAxisLabel.text =
                        "Acceleration evaluations";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (ErrorMetric)
            {
                case SimulationBenchmarkErrorMetric.RootMeanSquarePositionError:
                    verticalAxisLabel.text =
                        "RMSE position (m)";
                    break;

                case SimulationBenchmarkErrorMetric.MaxPositionError:
                    verticalAxisLabel.text =
                        "Max position error (m)";
                    break;

                case SimulationBenchmarkErrorMetric.MaxAbsoluteEnergyErrorPercent:
                    verticalAxisLabel.text =
                        "Max |energy error| (%)";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fixed pixel margins inside contentRect define the plot area, which shrinks with the
        /// element. Drawing is skipped once the area has no width or height; for example, a content
        /// width of 100 gives right = 76, which is not beyond left = 82.
        /// </summary>
        private void DrawPlot(MeshGenerationContext context)
        {
            if (plotPoints.Count == 0)
            {
                return;
            }

            Rect rect = contentRect;
            const float left = 82.0f;
            float right = rect.width - 24.0f;
            const float top = 76.0f;
            float bottom = rect.height - 46.0f;

            if (right <= left || bottom <= top)
            {
                return;
            }

            Painter2D painter = context.painter2D;
            // Paint order sets the layering: grid first, then method curves, then the frontier on
            // top.
            DrawGrid(painter, left, right, top, bottom);
            DrawMethodCurves(painter, left, right, top, bottom);
            DrawParetoFrontier(painter, left, right, top, bottom);
        }

        /// <summary>
        /// Draws five lines per axis at quarter positions, the same quarters PositionHorizontalTick
        /// and PositionVerticalTick use for the labels. Index 0, the left and bottom edges, gets
        /// the emphasized colour.
        /// </summary>
        private void DrawGrid(
            Painter2D painter,
            float left,
            float right,
            float top,
            float bottom)
        {
            painter.lineWidth = 1.0f;

            for (int tickIndex = 0;
                 tickIndex <= 4;
                 tickIndex++)
            {
                float normalized = tickIndex / 4.0f;

                painter.strokeColor =
                    SimulationUiThemePalette.GetGridLineColor(
                        Theme,
                        tickIndex == 0);

                float x = Mathf.Lerp(
                    left,
                    right,
                    normalized);

                painter.BeginPath();
                painter.MoveTo(new Vector2(x, top));
                painter.LineTo(new Vector2(x, bottom));
                painter.Stroke();

                // y runs from bottom to top because screen y grows downward, so index 0 is the
                // bottom line.
                float y = Mathf.Lerp(
                    bottom,
                    top,
                    normalized);

                painter.BeginPath();
                painter.MoveTo(new Vector2(left, y));
                painter.LineTo(new Vector2(right, y));
                painter.Stroke();
            }
        }

        /// <summary>
        /// Curves follow the legend's display order, so later methods paint over earlier ones where
        /// they cross.
        /// </summary>
        private void DrawMethodCurves(
            Painter2D painter,
            float left,
            float right,
            float top,
            float bottom)
        {
            foreach (SimulationMethod method in
                     SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                if (method == SimulationMethod.Exact ||
                    !visibleMethods.Contains(method))
                {
                    continue;
                }

                // Each method's points are gathered and sorted by cost so that its polyline runs
                // left to right rather than in study order.
                List<PlotPoint> methodPoints = new List<PlotPoint>();

                foreach (PlotPoint point in plotPoints)
                {
                    if (point.Source.Method == method)
                    {
                        methodPoints.Add(point);
                    }
                }

                methodPoints.Sort(delegate (PlotPoint first, PlotPoint second)
                {
                    return first.Cost.CompareTo(second.Cost);
                });

                Color accentColor =
                    SimulationMethodPresentation.GetAccentColor(
                        method,
                        Theme);

                // A single point gets only a marker, because a line needs at least two points.
                if (methodPoints.Count > 1)
                {
                    painter.strokeColor = accentColor;
                    painter.lineWidth = 1.8f;
                    painter.BeginPath();

                    for (int index = 0;
                         index < methodPoints.Count;
                         index++)
                    {
                        Vector2 plotPosition = ToPlotPosition(
                            methodPoints[index],
                            left,
                            right,
                            top,
                            bottom);

                        if (index == 0)
                        {
                            painter.MoveTo(plotPosition);
                        }
                        else
                        {
                            painter.LineTo(plotPosition);
                        }
                    }

                    painter.Stroke();
                }

                // Markers are filled after the line so they sit on top of it.
                foreach (PlotPoint point in methodPoints)
                {
                    DrawCircleMarker(
                        painter,
                        ToPlotPosition(
                            point,
                            left,
                            right,
                            top,
                            bottom),
                        accentColor,
                        3.4f);
                }
            }
        }

        /// <summary>
        /// The 3 px line and the diamond markers set the frontier apart from the 1.8 px method
        /// curves and circles it overlays.
        /// </summary>
        private void DrawParetoFrontier(
            Painter2D painter,
            float left,
            float right,
            float top,
            float bottom)
        {
            if (paretoPoints.Count == 0)
            {
                return;
            }

            Color frontierColor =
                SimulationUiThemePalette.GetParetoFrontierColor(Theme);

            if (paretoPoints.Count > 1)
            {
                painter.strokeColor = frontierColor;
                painter.lineWidth = 3.0f;
                painter.BeginPath();

                for (int index = 0;
                     index < paretoPoints.Count;
                     index++)
                {
                    Vector2 plotPosition = ToPlotPosition(
                        paretoPoints[index],
                        left,
                        right,
                        top,
                        bottom);

                    if (index == 0)
                    {
                        painter.MoveTo(plotPosition);
                    }
                    else
                    {
                        painter.LineTo(plotPosition);
                    }
                }

                painter.Stroke();
            }

            foreach (PlotPoint point in paretoPoints)
            {
                DrawDiamondMarker(
                    painter,
                    ToPlotPosition(
                        point,
                        left,
                        right,
                        top,
                        bottom),
                    frontierColor);
            }
        }

        /// <summary>
        /// Maps a point into the plot rectangle on log axes, with x growing with cost and y rising
        /// with error. Example: with a cost range of 0.001 to 1, a cost of about 0.0316 (log -1.5)
        /// normalizes to (-1.5 + 3) / 3 = 0.5 and lands midway between left and right. Mathf.Lerp
        /// clamps its fraction to 0..1, and padded ranges keep every point inside.
        /// </summary>
        private Vector2 ToPlotPosition(
            PlotPoint point,
            float left,
            float right,
            float top,
            float bottom)
        {
            double normalizedCost = NormalizeLogarithmic(
                point.Cost,
                minimumCost,
                maximumCost);

            double normalizedError = NormalizeLogarithmic(
                point.Error,
                minimumError,
                maximumError);

            return new Vector2(
                Mathf.Lerp(left, right, (float)normalizedCost),
                Mathf.Lerp(bottom, top, (float)normalizedError));
        }

        /// <summary>
        /// Returns the fraction of the way from minimum to maximum in log10 space. All three values
        /// must be positive and the span nonzero, which the filtering and ExpandLogRange provide.
        /// </summary>
        private static double NormalizeLogarithmic(
            double value,
            double minimum,
            double maximum)
        {
            return (Math.Log10(value) - Math.Log10(minimum)) /
                   (Math.Log10(maximum) - Math.Log10(minimum));
        }

        /// <summary>
        /// Fills a 14-sided polygon approximating a circle, with vertices spaced 2π/14 apart
        /// starting at angle 0, to the right of the centre.
        /// </summary>
        private static void DrawCircleMarker(
            Painter2D painter,
            Vector2 center,
            Color color,
            float radius)
        {
            painter.fillColor = color;
            painter.BeginPath();

            for (int vertex = 0;
                 vertex < MarkerSegmentCount;
                 vertex++)
            {
                float angle = 2.0f * Mathf.PI * vertex / MarkerSegmentCount;

                Vector2 position = new Vector2(
                    center.x + radius * Mathf.Cos(angle),
                    center.y + radius * Mathf.Sin(angle));

                if (vertex == 0)
                {
                    painter.MoveTo(position);
                }
                else
                {
                    painter.LineTo(position);
                }
            }

            painter.ClosePath();
            painter.Fill();
        }

        /// <summary>
        /// Uses a fixed 5 px half-diagonal, larger than the 3.4 px circles, so a frontier marker
        /// covers the method marker at the same position.
        /// </summary>
        private static void DrawDiamondMarker(
            Painter2D painter,
            Vector2 center,
            Color color)
        {
            const float radius = 5.0f;

            painter.fillColor = color;

            painter.BeginPath();
            painter.MoveTo(new Vector2(center.x, center.y - radius));
            painter.LineTo(new Vector2(center.x + radius, center.y));
            painter.LineTo(new Vector2(center.x, center.y + radius));
            painter.LineTo(new Vector2(center.x - radius, center.y));
            painter.ClosePath();
            painter.Fill();
        }

        /// <summary>
        /// Accepts only finite values above zero.
        /// </summary>
        private static bool IsPositiveFinite(double value)
        {
            return value > 0.0 &&
                   !double.IsNaN(value) &&
                   !double.IsInfinity(value);
        }

        /// <summary>
        /// Picking is turned off on the tick layers and labels too, so no part of the chart catches
        /// pointer events.
        /// </summary>
        private static VisualElement CreateTickLayer(string className)
        {
            VisualElement element = new VisualElement
            {
                pickingMode = PickingMode.Ignore
            };

            element.AddToClassList(className);
            return element;
        }

        private static Label CreateTickLabel(string name, string className)
        {
            Label label = new Label
            {
                name = name,
                pickingMode = PickingMode.Ignore
            };

            label.AddToClassList(className);
            return label;
        }

        /// <summary>
        /// The two end labels are pinned to the layer's edges. The middle labels sit at 25%, 50%
        /// and 75% and are pulled 28 px left of that point.
        /// </summary>
        private static void PositionHorizontalTick(Label label, int tickIndex)
        {
            if (tickIndex == 0)
            {
                label.style.left = 0.0f;
                return;
            }

            if (tickIndex == 4)
            {
                label.style.right = 0.0f;
                return;
            }

            label.style.left = Length.Percent(
                100.0f * tickIndex / 4.0f);

            label.style.marginLeft = -28.0f;
        }

        /// <summary>
        /// Index 0 is placed at 100% (the bottom) and index 4 at 0% (the top), matching DrawGrid's
        /// upward y. The -8 px margin lifts each label from its percentage position.
        /// </summary>
        private static void PositionVerticalTick(Label label, int tickIndex)
        {
            float normalized = tickIndex / 4.0f;

            label.style.top = Length.Percent(100.0f * (1.0f - normalized));
            label.style.marginTop = -8.0f;
        }
    }
}
