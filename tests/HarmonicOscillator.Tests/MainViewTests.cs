/*
 * Tests the main view through the Laboratory scene: the status line, summary table, tracks and
 * plots during play, step, pause and reset, plus theme switching, exit and panel reload. It also
 * checks the pure helpers behind the views: how track positions are clamped and mapped to pixels,
 * how plot values and times are normalized on log and linear axes, how plot sampling keeps drawn
 * points fixed as playback grows, and how axis ticks are placed and formatted.
 */
using System;
using System.Linq;
using HarmonicOscillator.Core.Simulation;
using HarmonicOscillator.Unity.UI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class MainViewTests
    {
        [Fact]
        public void Play_AdvancesTheStatusTheSummaryTableAndTheTracks()
        {
            var laboratory = new Laboratory();
            // The default run has 600 steps, which is 60 s at 0.1 s per step.
            Assert.Equal("Ready | t = 0.00 s | step 0 / 600", laboratory.Status);

            laboratory.Click("play-button");
            // Ten frames of 0.1 s advance ten steps, to t = 1.00 s.
            laboratory.RunFrames(10, 0.1f);

            Assert.Equal("Playing | t = 1.00 s | step 10 / 600", laboratory.Status);
            var table = laboratory.Q<SimulationSummaryTableView>();
            Assert.Equal(10, table.GetSummary(SimulationMethod.RungeKutta4).CompletedSteps);
            Assert.Equal(SimulationSummaryStatus.Running, table.GetSummary(SimulationMethod.RungeKutta4).Status);
            var exactTrack = laboratory.Q<SpringMassTrackView>();
            // Starting at 1 m from rest with unit mass and stiffness, the exact position at 1 s is
            // cos(1).
            Assert.Equal(Math.Cos(1.0), exactTrack.CurrentPosition, 12);
            // The tooltip shows a signed position to three decimals and the visible half range.
            Assert.Equal("Exact: t=1.00 s, x=+0.540 m, visible range +/-1 m", exactTrack.tooltip);
            // Steps 0 to 10 give 11 visible samples.
            Assert.Equal(11, laboratory.Q<SimulationComparisonPlotView>("position-error-plot").GetVisibleSampleCount(SimulationMethod.Exact));
        }

        [Fact]
        public void Step_MovesOneStepAndPauses()
        {
            var laboratory = new Laboratory();

            // Step advances exactly one step and leaves playback paused, so later frames add
            // nothing.
            laboratory.Click("step-button");
            laboratory.RunFrames(10, 0.1f);

            Assert.Equal("Paused | t = 0.10 s | step 1 / 600", laboratory.Status);
        }

        [Fact]
        public void Pause_StopsPlayback()
        {
            var laboratory = new Laboratory();
            laboratory.Click("play-button");
            laboratory.RunFrames(3, 0.1f);

            laboratory.Click("pause-button");
            laboratory.RunFrames(10, 0.1f);

            // Only the three frames before Pause count.
            Assert.Equal("Paused | t = 0.30 s | step 3 / 600", laboratory.Status);
        }

        [Fact]
        public void Reset_ReturnsToStepZero()
        {
            var laboratory = new Laboratory();
            laboratory.Click("play-button");
            laboratory.RunFrames(3, 0.1f);

            laboratory.Click("reset-button");

            Assert.Equal("Ready | t = 0.00 s | step 0 / 600", laboratory.Status);
            Assert.Equal(SimulationSummaryStatus.Ready, laboratory.Q<SimulationSummaryTableView>().GetSummary(SimulationMethod.Exact).Status);
            // Reset puts the exact track back at the initial position of 1 m.
            Assert.Equal(1.0, laboratory.Q<SpringMassTrackView>().CurrentPosition);
        }

        [Fact]
        public void Theme_SwitchesEveryView()
        {
            var laboratory = new Laboratory();

            // One click switches every view to Light; the second click returns them to Dark.
            laboratory.Click("theme-button");

            Assert.Equal(SimulationUiTheme.Light, laboratory.Q<SpringMassTrackView>().Theme);
            Assert.Equal(SimulationUiTheme.Light, laboratory.Q<SimulationComparisonPlotView>("energy-error-plot").Theme);
            Assert.Equal(SimulationUiTheme.Light, laboratory.Q<SimulationSummaryTableView>().Theme);
            Assert.Equal(SimulationUiTheme.Light, laboratory.Q<SimulationTradeoffPlotView>().Theme);
            Assert.Equal(SimulationUiTheme.Light, laboratory.Q<AnalysisSettingsDialogView>().Theme);

            laboratory.Click("theme-button");
            Assert.Equal(SimulationUiTheme.Dark, laboratory.Q<SpringMassTrackView>().Theme);
        }

        [Fact]
        public void Exit_AsksTheApplicationToQuit()
        {
            var laboratory = new Laboratory();
            int quitRequests = 0;
            Action onQuit = () => quitRequests++;
            // The handler is removed in finally because Application.quitting is static and would
            // otherwise outlive this test.
            Application.quitting += onQuit;
            try
            {
                laboratory.Click("exit-button");
            }
            finally
            {
                Application.quitting -= onQuit;
            }

            Assert.Equal(1, quitRequests);
        }

        [Fact]
        public void Reload_BindsTheNewRootAndReleasesTheOld()
        {
            var laboratory = new Laboratory();
            VisualElement oldRoot = laboratory.Root;

            // After Reload the old root must be emptied and the new root's buttons must drive
            // playback.
            laboratory.GameObject.GetComponent<PanelRenderer>().Reload();
            laboratory.Click("play-button");
            laboratory.RunFrames(2, 0.1f);

            Assert.Equal(0, oldRoot.childCount);
            Assert.Equal("Playing | t = 0.20 s | step 2 / 600", laboratory.Status);
        }

        [Fact]
        public void TrackScale_ClampsPositionsAtTheDisplayEdge()
        {
            // 3.0 over a half range of 2 clamps to 1; -0.5 / 2 = -0.25.
            Assert.Equal(1.0, OscillatorDisplayScale.NormalizePosition(3.0, 2.0));
            Assert.Equal(-0.25, OscillatorDisplayScale.NormalizePosition(-0.5, 2.0));
            Assert.True(OscillatorDisplayScale.IsOutsideVisibleRange(-2.5, 2.0));
            // A position exactly at the edge still counts as inside.
            Assert.False(OscillatorDisplayScale.IsOutsideVisibleRange(2.0, 2.0));
            // -9 clamps to -1, giving the left pixel 100; 0 maps to the middle of 100 to 300,
            // which is 200.
            Assert.Equal(100f, OscillatorDisplayScale.MapPositionToPixels(-9.0, 2.0, 100f, 300f));
            Assert.Equal(200f, OscillatorDisplayScale.MapPositionToPixels(0.0, 2.0, 100f, 300f));
            // A zero or NaN half range is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => OscillatorDisplayScale.NormalizePosition(1.0, 0.0));
            Assert.Throws<ArgumentOutOfRangeException>(() => OscillatorDisplayScale.NormalizePosition(1.0, double.NaN));
        }

        [Fact]
        public void PlotScale_PutsPositionErrorOnALogAxisWithAFloorAndEnergyErrorOnALinearOne()
        {
            const SimulationHistoryMetric position = SimulationHistoryMetric.PositionError;
            // Zero and values below the floor both map to the bottom of the position-error axis.
            Assert.Equal(0.0, SimulationHistoryPlotScale.NormalizeValue(0.0, 1e-2, position));
            Assert.Equal(0.0, SimulationHistoryPlotScale.NormalizeValue(1e-9, 1e-2, position));
            // On the log axis, 1e-4 lands halfway below the 1e-2 top.
            Assert.Equal(0.5, SimulationHistoryPlotScale.NormalizeComparisonValue(1e-4, 1e-2, position), 12);
            // Values above the top clamp to 1.
            Assert.Equal(1.0, SimulationHistoryPlotScale.NormalizeValue(5.0, 1e-2, position));

            const SimulationHistoryMetric energy = SimulationHistoryMetric.EnergyErrorPercent;
            // The energy axis is linear and symmetric: (2 + 4) / 8 = 0.75.
            Assert.Equal(0.0, SimulationHistoryPlotScale.NormalizeValue(-4.0, 4.0, energy));
            Assert.Equal(0.75, SimulationHistoryPlotScale.NormalizeValue(2.0, 4.0, energy));
            // A metric value outside the enum is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => SimulationHistoryPlotScale.NormalizeValue(0.0, 1.0, (SimulationHistoryMetric)7));
            Assert.Throws<ArgumentOutOfRangeException>(() => SimulationHistoryPlotScale.NormalizeTime(1.0, 0.0));
            // A time past the horizon clamps to 1.
            Assert.Equal(1.0, SimulationHistoryPlotScale.NormalizeTime(12.0, 10.0));

            // The visible count is the step plus one, clamped between 1 and the total: step 0
            // gives 1, and step 900 gives 601.
            Assert.Equal(1, SimulationHistoryPlotScale.CalculateVisibleSampleCount(0, 601));
            Assert.Equal(601, SimulationHistoryPlotScale.CalculateVisibleSampleCount(900, 601));

            var controller = new SimulationController(SimulationSettingsDefaults.Create());
            SimulationResult exact = controller.GetResult(SimulationMethod.Exact);
            // Exact has no position error, so the shared range falls back to the floor.
            Assert.Equal(SimulationHistoryPlotScale.MinimumPositionError, SimulationHistoryPlotScale.CalculateSharedValueRange(new[] { exact }, position));
            // The shared energy range is set by the largest error, which is Explicit Euler's here.
            Assert.Equal(
                controller.GetResult(SimulationMethod.ExplicitEuler).MaxAbsoluteEnergyErrorPercent,
                SimulationHistoryPlotScale.CalculateSharedValueRange(controller.Results, energy));
        }

        [Fact]
        public void PlotSampling_KeepsTheDrawnSamplesInPlaceAsPlaybackAdvances()
        {
            // A smaller third argument gives a smaller stride for the same samples and width.
            int stride = SimulationPlotSampling.CalculateStableSourceStride(10001, 600f, 5);
            Assert.True(stride > 1);
            Assert.True(SimulationPlotSampling.CalculateStableSourceStride(10001, 600f, 1) < stride);

            // Every point except the last sits on a multiple of the stride, and the last is always
            // the newest sample. Adding a sample therefore moves only the final point.
            int[] before = DrawnIndices(5000, stride);
            int[] after = DrawnIndices(5001, stride);
            Assert.Equal(4999, before.Last());
            Assert.Equal(5000, after.Last());
            Assert.Equal(before.Take(before.Length - 1), after.Take(before.Length - 1));
            Assert.All(before.Take(before.Length - 1), index => Assert.Equal(0, index % stride));
            // A single visible sample draws just index 0.
            Assert.Equal(new[] { 0 }, DrawnIndices(1, stride));
        }

        /// <summary>
        /// Maps each rendered plot point to the source sample it draws.
        /// </summary>
        private static int[] DrawnIndices(int visibleSampleCount, int stride)
        {
            return Enumerable.Range(0, SimulationPlotSampling.CalculateStableRenderedPointCount(visibleSampleCount, stride))
                .Select(plotIndex => SimulationPlotSampling.GetStableSourceIndex(plotIndex, visibleSampleCount, stride))
                .ToArray();
        }

        [Fact]
        public void AxisTicks_SpanTheFiveGridLines()
        {
            // Five grid lines from -4 to 4 are spaced 2 apart, so index 3 is 2; index 5 is past
            // the last line.
            Assert.Equal(-4.0, SimulationAxisTicks.GetLinearTick(-4.0, 4.0, 0));
            Assert.Equal(2.0, SimulationAxisTicks.GetLinearTick(-4.0, 4.0, 3));
            // 1e-6 to 1e2 spans eight decades, so each of the four gaps is two decades, and index
            // 1 is 1e-4.
            Assert.Equal(1e-4, SimulationAxisTicks.GetLogarithmicTick(1e-6, 1e2, 1), 15);
            Assert.Throws<ArgumentOutOfRangeException>(() => SimulationAxisTicks.GetLinearTick(0.0, 1.0, 5));
            // A log axis cannot start at zero.
            Assert.Throws<ArgumentOutOfRangeException>(() => SimulationAxisTicks.GetLogarithmicTick(0.0, 1.0, 1));
            // Ordinary values print plainly, very small ones in short exponent form, and zero as
            // "0".
            Assert.Equal("2.5", SimulationAxisTicks.FormatTick(2.5));
            Assert.Equal("1.2e-5", SimulationAxisTicks.FormatTick(1.2e-5));
            Assert.Equal("0", SimulationAxisTicks.FormatTick(0.0));
        }
    }
}
