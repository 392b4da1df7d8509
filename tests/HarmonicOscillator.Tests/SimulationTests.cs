/*
 * Checks the oscillator simulation end to end: the controller runs every method against the exact
 * solution, and the runner integrates one method. It also covers how settings validate their
 * inputs, how playback walks through steps over elapsed time, and how the prefix summary
 * accumulator reuses work between calls. The Settings helper fixes mass 4 and spring constant 9,
 * so every exact solution uses angular frequency sqrt(9/4) = 1.5.
 */
using System;
using System.Linq;
using HarmonicOscillator.Core.Numerics;
using HarmonicOscillator.Core.Simulation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HarmonicOscillator.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Builds settings whose defaults give 100 steps of 0.1 over 10 s. Each test overrides only
        /// the values it exercises.
        /// </summary>
        private static SimulationSettings Settings(
            double timeStep = 0.1,
            double totalTime = 10.0,
            double errorThreshold = 0.15,
            bool stop = false,
            double initialPosition = 1.0,
            double initialVelocity = 0.0)
        {
            // The argument order is mass, spring constant, initial position, initial velocity,
            // time step, total time, error threshold, stop flag, the same order the Create helper
            // names below.
            return new SimulationSettings(4.0, 9.0, initialPosition, initialVelocity, timeStep, totalTime, errorThreshold, stop);
        }

        [Fact]
        public void Simulate_RunsEveryMethodAgainstTheExactState()
        {
            // A nonzero initial velocity makes the exact position depend on both its cosine and
            // its sine terms.
            var controller = new SimulationController(Settings(initialVelocity: 0.5));

            // The controller holds one result per enum value, in the order Enum.GetValues yields
            // them.
            Assert.Equal(Enum.GetValues(typeof(SimulationMethod)).Cast<SimulationMethod>(), controller.Results.Select(r => r.Method));
            double w = Math.Sqrt(9.0 / 4.0);
            foreach (SimulationResult result in controller.Results)
            {
                // 10.0 / 0.1 gives 100 steps, plus the initial sample at step 0, so each result
                // holds 101 samples.
                Assert.Equal(101, result.Samples.Count);
                SimulationSample last = result.Samples[100];
                Assert.Equal(100, last.StepIndex);
                Assert.Equal(10.0, last.State.Time, 12);
                // The exact position is x0·cos(wt) + v0/w·sin(wt), here with x0 = 1, v0 = 0.5 and
                // w = 1.5.
                double exactPosition = Math.Cos(w * 10.0) + 0.5 / w * Math.Sin(w * 10.0);
                // PositionError is signed, numeric minus exact, not an absolute value.
                Assert.Equal(last.State.Position - exactPosition, last.PositionError, 12);
                double energy = 0.5 * 4.0 * last.State.Velocity * last.State.Velocity + 0.5 * 9.0 * last.State.Position * last.State.Position;
                Assert.Equal(energy, last.Energy, 12);
                // Initial energy is 0.5·4·0.5² + 0.5·9·1² = 0.5 + 4.5 = 5.0.
                double initialEnergy = 0.5 * 4.0 * 0.25 + 0.5 * 9.0;
                // Energy error is a percentage of the initial energy. The division costs
                // precision, so only 9 digits are compared.
                Assert.Equal(100.0 * (energy - initialEnergy) / initialEnergy, last.EnergyErrorPercent, 9);
            }

            // The exact method is measured against itself, so its error is zero.
            Assert.Equal(0.0, controller.GetResult(SimulationMethod.Exact).MaxPositionError, 12);
            // Each higher-order method is closer to the exact solution.
            Assert.True(controller.GetResult(SimulationMethod.RungeKutta4).MaxPositionError < 1e-4);
            Assert.True(controller.GetResult(SimulationMethod.RungeKutta4).MaxPositionError
                        < controller.GetResult(SimulationMethod.VelocityVerlet).MaxPositionError);
            Assert.True(controller.GetResult(SimulationMethod.VelocityVerlet).MaxPositionError
                        < controller.GetResult(SimulationMethod.SymplecticEuler).MaxPositionError);
            // Explicit Euler gains energy; the symplectic methods keep it bounded.
            Assert.True(controller.GetResult(SimulationMethod.ExplicitEuler).Samples[100].EnergyErrorPercent > 10.0);
            Assert.True(controller.GetResult(SimulationMethod.SymplecticEuler).MaxAbsoluteEnergyErrorPercent < 20.0);

            // 2.1 / 0.15 rounds up to 14.000000000000002, yet step 14 already reaches T.
            var rounded = new SimulationController(Settings(timeStep: 0.15, totalTime: 2.1));
            // Counting 14 steps rather than 15 shows the step count tolerates the rounding noise
            // in the division.
            Assert.Equal(14, rounded.FinalStepIndex);
            // The exact comparison, with no tolerance, shows the last sample's time is set to the
            // total time rather than summed as 14·0.15.
            Assert.Equal(2.1, rounded.GetResult(SimulationMethod.RungeKutta4).FinalTime);
        }

        [Fact]
        public void Simulate_StopsANumericalMethodAfterTheFirstSampleOverTheThreshold()
        {
            // A step of 0.2 over 10 s gives 50 steps. A threshold of 0.05 with the stop flag set
            // ends a method at its first sample past the threshold.
            var controller = new SimulationController(Settings(timeStep: 0.2, errorThreshold: 0.05, stop: true));

            SimulationResult euler = controller.GetResult(SimulationMethod.ExplicitEuler);
            Assert.True(euler.StoppedEarly);
            // The sample that crossed the threshold is kept as the last one, and every sample
            // before it stayed within the threshold.
            Assert.True(Math.Abs(euler.Samples[euler.Samples.Count - 1].PositionError) > 0.05);
            for (int i = 0; i < euler.Samples.Count - 1; i++)
            {
                Assert.True(Math.Abs(euler.Samples[i].PositionError) <= 0.05);
            }

            // Sample 0 is the initial state, so the completed steps are one fewer than the
            // samples.
            Assert.Equal(euler.Samples.Count - 1, euler.CompletedSteps);
            // An early stop falls on a full step, so the final time is steps·0.2 with no
            // shortening.
            Assert.Equal(euler.CompletedSteps * 0.2, euler.FinalTime, 12);
            Assert.False(controller.GetResult(SimulationMethod.Exact).StoppedEarly);
            Assert.False(controller.GetResult(SimulationMethod.RungeKutta4).StoppedEarly);
            // RK4 stays within 0.05 for all 50 steps.
            Assert.Equal(50, controller.GetResult(SimulationMethod.RungeKutta4).CompletedSteps);

            // Without the stop flag, Euler runs to the end even though it crosses the same
            // threshold.
            var noStop = new SimulationController(Settings(timeStep: 0.2, errorThreshold: 0.05));
            Assert.False(noStop.GetResult(SimulationMethod.ExplicitEuler).StoppedEarly);
        }

        [Fact]
        public void Runner_ShortensTheLastStepToEndAtTheTotalTime()
        {
            // With dt = 0.3 and T = 1.0, full steps reach 0.3, 0.6 and 0.9, and a fourth step
            // shortened to 0.1 lands exactly on 1.0.
            SimulationResult result = new SimulationRunner().Run(SimulationMethod.VelocityVerlet, Settings(timeStep: 0.3, totalTime: 1.0));

            Assert.Equal(4, result.CompletedSteps);
            Assert.Equal(0.9, result.Samples[3].State.Time, 12);
            Assert.Equal(1.0, result.FinalTime);
            double sumOfSquares = 0.0;
            foreach (SimulationSample sample in result.Samples)
            {
                sumOfSquares += sample.PositionError * sample.PositionError;
            }

            // The RMS covers all 5 samples, the initial one included.
            Assert.Equal(Math.Sqrt(sumOfSquares / 5), result.RootMeanSquarePositionError, 15);
            // The exact method has no integrator, so asking for one throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => SimulationRunner.CreateIntegrator(SimulationMethod.Exact));
            Assert.IsType<RungeKutta4Integrator>(SimulationRunner.CreateIntegrator(SimulationMethod.RungeKutta4));
        }

        [Fact]
        public void Runner_GivesZeroEnergyErrorWhenTheInitialEnergyIsZero()
        {
            // Starting at rest at the origin gives zero initial energy, so the percentage would be
            // 0/0. The runner reports 0 instead.
            SimulationResult result = new SimulationRunner().Run(SimulationMethod.ExplicitEuler, Settings(initialPosition: 0.0));

            Assert.All(result.Samples, sample => Assert.Equal(0.0, sample.EnergyErrorPercent));
        }

        [Fact]
        public void Settings_RefuseValuesOutOfRangeUnderTheirParameterName()
        {
            // Each of the seven numeric parameters is tried in turn against the values it must
            // refuse.
            foreach (string parameter in new[] { "mass", "springConstant", "initialPosition", "initialVelocity", "timeStep", "totalTime", "errorThreshold" })
            {
                // The initial conditions may be zero or negative and only need to be finite. For
                // them only NaN and positive infinity are tried. Every other parameter must be
                // finite and positive.
                bool mayBeZeroOrNegative = parameter == "initialPosition" || parameter == "initialVelocity";
                double[] refused = mayBeZeroOrNegative
                    ? new[] { double.NaN, double.PositiveInfinity }
                    : new[] { double.NaN, double.NegativeInfinity, 0.0, -1.0 };

                foreach (double value in refused)
                {
                    var exception = Assert.Throws<ArgumentOutOfRangeException>(() => Create(parameter, value));
                    // The exception names the offending constructor parameter, so callers can tell
                    // which input failed.
                    Assert.Equal(parameter, exception.ParamName);
                }

                if (mayBeZeroOrNegative)
                {
                    // A negative initial condition is accepted; the assertion is that no exception
                    // is thrown.
                    Create(parameter, -2.0);
                }
            }
        }

        [Fact]
        public void Settings_RefuseATimeStepThatNeedsTooManySteps()
        {
            // dt = 1 over MaximumStepCount seconds needs exactly the maximum number of steps,
            // which is allowed.
            new SimulationSettings(1, 1, 1, 0, 1.0, SimulationSettings.MaximumStepCount, 1, false);

            // Halving the step doubles the step count past the limit, and the time step is blamed.
            var exception = Assert.Throws<ArgumentOutOfRangeException>(
                () => new SimulationSettings(1, 1, 1, 0, 0.5, SimulationSettings.MaximumStepCount, 1, false));
            Assert.Equal("timeStep", exception.ParamName);
        }

        /// <summary>
        /// Varies only the named parameter and keeps every other one at a valid value, so any
        /// exception comes from that parameter alone.
        /// </summary>
        private static SimulationSettings Create(string parameter, double value)
        {
            return new SimulationSettings(
                parameter == "mass" ? value : 1.0,
                parameter == "springConstant" ? value : 1.0,
                parameter == "initialPosition" ? value : 1.0,
                parameter == "initialVelocity" ? value : 0.0,
                parameter == "timeStep" ? value : 0.1,
                parameter == "totalTime" ? value : 10.0,
                parameter == "errorThreshold" ? value : 0.1,
                true);
        }

        [Fact]
        public void Playback_PlaysStepsPausesAndResets()
        {
            // dt = 0.25 over 2 s gives 8 steps.
            var controller = new SimulationController(Settings(timeStep: 0.25, totalTime: 2.0));
            Assert.Equal(SimulationPlaybackState.Ready, controller.State);
            Assert.Equal(8, controller.FinalStepIndex);

            // Elapsed time is ignored until Play is called.
            controller.AdvancePlayback(1.0);
            Assert.Equal(0, controller.CurrentStepIndex);

            controller.Play();
            // 0.6 s covers two steps of 0.25 and leaves 0.1 carried over.
            controller.AdvancePlayback(0.6);
            Assert.Equal(2, controller.CurrentStepIndex);
            // The carried 0.1 plus 0.15 makes another full 0.25, so playback reaches step 3.
            controller.AdvancePlayback(0.15);
            Assert.Equal(3, controller.CurrentStepIndex);
            Assert.Equal(SimulationPlaybackState.Playing, controller.State);

            // While paused, elapsed time moves nothing.
            controller.Pause();
            controller.AdvancePlayback(1.0);
            Assert.Equal(3, controller.CurrentStepIndex);
            Assert.Equal(SimulationPlaybackState.Paused, controller.State);

            // Step advances one sample without leaving the paused state.
            controller.Step();
            Assert.Equal(4, controller.CurrentStepIndex);
            Assert.Equal(SimulationPlaybackState.Paused, controller.State);
            // Step 4 sits at time 4·0.25 = 1.0.
            Assert.Equal(1.0, controller.GetCurrentSample(SimulationMethod.Exact).State.Time);

            controller.Play();
            // 0.2 s is less than one step, so the index does not move.
            controller.AdvancePlayback(0.2);
            Assert.Equal(4, controller.CurrentStepIndex);
            // Playback clamps at the final step 8 and switches to Completed.
            controller.AdvancePlayback(5.0);
            Assert.Equal(8, controller.CurrentStepIndex);
            Assert.Equal(SimulationPlaybackState.Completed, controller.State);

            // Neither Play nor Step moves a completed playback.
            controller.Play();
            controller.Step();
            Assert.Equal(SimulationPlaybackState.Completed, controller.State);
            Assert.Equal(8, controller.CurrentStepIndex);

            // Reset returns to Ready at step 0, and playback can then run again.
            controller.Reset();
            Assert.Equal(SimulationPlaybackState.Ready, controller.State);
            Assert.Equal(0, controller.CurrentStepIndex);
            controller.Play();
            controller.AdvancePlayback(0.25);
            Assert.Equal(1, controller.CurrentStepIndex);
        }

        [Fact]
        public void Playback_KeepsShowingTheLastSampleOfAMethodThatStoppedEarly()
        {
            var controller = new SimulationController(Settings(timeStep: 0.2, errorThreshold: 0.05, stop: true));
            SimulationResult euler = controller.GetResult(SimulationMethod.ExplicitEuler);

            controller.Play();
            // 100 s far exceeds the 50 steps, so playback runs to the end.
            controller.AdvancePlayback(100.0);

            // A method that stopped early keeps showing its own last sample object, while the
            // exact method goes on to step 50.
            Assert.Same(euler.Samples[euler.Samples.Count - 1], controller.GetCurrentSample(SimulationMethod.ExplicitEuler));
            Assert.Equal(50, controller.GetCurrentSample(SimulationMethod.Exact).StepIndex);
        }

        [Fact]
        public void PrefixSummary_VisitsOnlyNewSamplesForwardAndStartsOverBackward()
        {
            var controller = new SimulationController(Settings(timeStep: 0.2, errorThreshold: 0.05, stop: true));
            SimulationResult rk4 = controller.GetResult(SimulationMethod.RungeKutta4);
            // The RK4 result completes all 50 steps under this threshold.
            var accumulator = new SimulationPrefixSummaryAccumulator(rk4);

            // GetSummary takes the current step and the final step. At step 0 nothing has been
            // completed yet.
            SimulationPrefixSummary ready = accumulator.GetSummary(0, 50);
            Assert.Equal(SimulationSummaryStatus.Ready, ready.Status);
            Assert.Equal(0, ready.CompletedSteps);

            SimulationPrefixSummary running = accumulator.GetSummary(10, 50);
            Assert.Equal(SimulationSummaryStatus.Running, running.Status);
            Assert.Equal(10, running.CompletedSteps);
            // Reaching step 10 visits samples 0 through 10, 11 in all.
            Assert.Equal(11, accumulator.SampleVisitCount);
            double maxOfPrefix = 0.0;
            for (int i = 0; i <= 10; i++)
            {
                maxOfPrefix = Math.Max(maxOfPrefix, Math.Abs(rk4.Samples[i].PositionError));
            }

            // The running maximum is the largest absolute position error within the prefix.
            Assert.Equal(maxOfPrefix, running.MaxPositionError);

            SimulationPrefixSummary final = accumulator.GetSummary(50, 50);
            // Moving forward visits only the 40 new samples: 11 + 40 = 51.
            Assert.Equal(51, accumulator.SampleVisitCount);
            Assert.Equal(SimulationSummaryStatus.Completed, final.Status);
            // At the final step, the summary matches the statistics of the whole result.
            Assert.Equal(rk4.MaxPositionError, final.MaxPositionError);
            Assert.Equal(rk4.RootMeanSquarePositionError, final.RootMeanSquarePositionError);
            Assert.Equal(rk4.MaxAbsoluteEnergyErrorPercent, final.MaxAbsoluteEnergyErrorPercent);
            Assert.Equal(rk4.CompletedSteps, final.CompletedSteps);

            // Moving backward starts over from sample 0, visiting 6 samples: 51 + 6 = 57.
            accumulator.GetSummary(5, 50);
            Assert.Equal(57, accumulator.SampleVisitCount);
            // Rebuilding the step 10 prefix after the restart gives the same RMS as the first
            // pass.
            Assert.Equal(running.RootMeanSquarePositionError, accumulator.GetSummary(10, 50).RootMeanSquarePositionError);
        }

        [Fact]
        public void PrefixSummary_ReportsStoppedEarlyOnceTheMethodHasEnded()
        {
            var controller = new SimulationController(Settings(timeStep: 0.2, errorThreshold: 0.05, stop: true));
            SimulationResult euler = controller.GetResult(SimulationMethod.ExplicitEuler);
            var accumulator = new SimulationPrefixSummaryAccumulator(euler);

            // One step before the early stop, the method still counts as running.
            Assert.Equal(SimulationSummaryStatus.Running, accumulator.GetSummary(euler.CompletedSteps - 1, 50).Status);
            // Past the stop, status becomes StoppedEarly and CompletedSteps stays at the result's
            // count.
            SimulationPrefixSummary stopped = accumulator.GetSummary(euler.CompletedSteps + 5, 50);
            Assert.Equal(SimulationSummaryStatus.StoppedEarly, stopped.Status);
            Assert.Equal(euler.CompletedSteps, stopped.CompletedSteps);
            // Even at the final step, the status stays StoppedEarly rather than Completed.
            Assert.Equal(SimulationSummaryStatus.StoppedEarly, accumulator.GetSummary(50, 50).Status);
            Assert.Equal(euler.RootMeanSquarePositionError, stopped.RootMeanSquarePositionError);
        }
    }
}
