/*
 * Tests SimulationBenchmarkRunner and SimulationBenchmarkOptions. A study must hold one point per
 * method and time step, with step counts, acceleration-evaluation costs, timings and error metrics
 * consistent with the settings. The runner must refuse a time step that needs too many steps. The
 * options must reject empty, non-positive, NaN or out-of-range arguments and provide a fixed
 * default list of time steps.
 */
using System;
using System.Linq;
using HarmonicOscillator.Core.Performance;
using HarmonicOscillator.Core.Simulation;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class BenchmarkTests
    {
        [Fact]
        public void Study_MeasuresEveryMethodAtEveryTimeStep()
        {
            // Time step 0.1 over a total time of 4 s; the study replaces the time step with each
            // entry in the options.
            var settings = new SimulationSettings(1, 1, 1, 0, 0.1, 4, 0.001, true);
            var options = new SimulationBenchmarkOptions(new[] { 0.5, 0.25 }, 0, 2, 1000);

            SimulationBenchmarkStudy study = new SimulationBenchmarkRunner().Run(settings, options);

            // Five methods times two time steps gives 10 points, with Exact first.
            Assert.Equal(10, study.Points.Count);
            Assert.Equal(SimulationMethod.Exact, study.Points[0].Method);
            // 0.3 is 0.05 away from 0.25 and 0.2 away from 0.5, so the 0.25 point is returned.
            SimulationBenchmarkPoint rk4 = study.FindClosestPoint(SimulationMethod.RungeKutta4, 0.3);
            Assert.Equal(0.25, rk4.TimeStep);
            // Early stopping is off in a study, so every method covers the whole horizon.
            Assert.Equal(16, study.FindClosestPoint(SimulationMethod.ExplicitEuler, 0.25).CompletedSteps);
            // A total time of 4 s at 0.25 s per step is 16 steps.
            Assert.Equal(16, rk4.CompletedSteps);
            // Four acceleration evaluations per RK4 step: 16 × 4 = 64. Velocity Verlet uses two
            // per step: 16 × 2 = 32.
            Assert.Equal(64.0, rk4.GetCost(SimulationBenchmarkCostMetric.AccelerationEvaluations));
            Assert.Equal(32.0, study.FindClosestPoint(SimulationMethod.VelocityVerlet, 0.25).GetCost(SimulationBenchmarkCostMetric.AccelerationEvaluations));
            // The metric accessors must return the same values as the named properties.
            Assert.Equal(rk4.FullRunTiming.MedianMilliseconds, rk4.GetCost(SimulationBenchmarkCostMetric.MedianFullRunMilliseconds));
            Assert.Equal(rk4.MaxAbsoluteEnergyErrorPercent, rk4.GetError(SimulationBenchmarkErrorMetric.MaxAbsoluteEnergyErrorPercent));
            Assert.True(rk4.GetError(SimulationBenchmarkErrorMetric.RootMeanSquarePositionError)
                        < study.FindClosestPoint(SimulationMethod.ExplicitEuler, 0.25).GetError(SimulationBenchmarkErrorMetric.RootMeanSquarePositionError));
            // The run count given in the options shows up as the number of measured kernel runs.
            Assert.Equal(2, rk4.KernelTiming.MeasuredRunCount);
        }

        [Fact]
        public void Study_RefusesATimeStepThatNeedsTooManySteps()
        {
            // A total time of 100 s at 0.01 s would be 10000 steps; the 0.5 entry alone would
            // pass.
            var settings = new SimulationSettings(1, 1, 1, 0, 0.1, 100, 0.1, true);
            var options = new SimulationBenchmarkOptions(new[] { 0.5, 0.01 }, 0, 1, 1000);

            // One refused time step fails the whole run, not just that point.
            var exception = Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkRunner().Run(settings, options));

            Assert.Equal("timeStep", exception.ParamName);
            Assert.Contains("10000 steps", exception.Message);
        }

        [Fact]
        public void Options_RefuseWhatTheRunnerCannotMeasure()
        {
            // An empty list is an ArgumentException; each bad number below is an
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentException>(() => new SimulationBenchmarkOptions(new double[0], 0, 1, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkOptions(new[] { 0.0 }, 0, 1, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkOptions(new[] { double.NaN }, 0, 1, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkOptions(new[] { 0.1 }, -1, 1, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkOptions(new[] { 0.1 }, 0, 0, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimulationBenchmarkOptions(new[] { 0.1 }, 0, 1, 0));
            // The default time steps run from coarsest to finest.
            Assert.Equal(new[] { 0.2, 0.1, 0.05, 0.02, 0.01 }, SimulationBenchmarkOptions.CreateDefault().TimeSteps.ToArray());
        }
    }
}
