/*
 * Times each method at each requested time step in two ways: a bare stepping loop (the kernel) and
 * a full SimulationRunner run. Each point also records the accuracy figures of the last timed full
 * run. For every time step the step count is checked against the safety limit, and the settings
 * are copied with that step and early stopping off. The five methods then run in a fixed order.
 * Each measurement does its warm-up runs untimed before the timed ones, and elapsed times come
 * from Stopwatch timestamps converted to milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using HarmonicOscillator.Core.Numerics;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Core.Performance
{
    /// <summary>
    /// Benchmarks solver kernels and complete simulation workloads across a requested set of time steps.
    ///
    /// The study uses one fixed horizon for every time step, so the run count varies by design.
    ///
    /// Kernel measurements only advance the state and exclude sample recording. Full-run measurements
    /// use the SimulationRunner implementation and therefore include those steps.
    /// </summary>
    public sealed class SimulationBenchmarkRunner
    {
        /// <summary>
        /// Fixed order in which methods are measured, which is also the order of points within each
        /// time step of the study.
        /// </summary>
        private static readonly SimulationMethod[] MethodsInStudyOrder =
        {
            SimulationMethod.Exact,
            SimulationMethod.ExplicitEuler,
            SimulationMethod.SymplecticEuler,
            SimulationMethod.VelocityVerlet,
            SimulationMethod.RungeKutta4
        };

        private readonly SimulationRunner simulationRunner;

        public SimulationBenchmarkRunner()
        {
            simulationRunner = new SimulationRunner();
        }

        public SimulationBenchmarkStudy Run(
            SimulationSettings sourceSettings,
            SimulationBenchmarkOptions options)
        {
            if (sourceSettings == null)
                throw new ArgumentNullException("sourceSettings");

            if (options == null)
                throw new ArgumentNullException("options");

            var points = new List<SimulationBenchmarkPoint>();

            // Time steps are processed in the order the options list them; a step count above the
            // limit throws before any method at that step is measured.
            foreach (double timeStep in options.TimeSteps)
            {
                int numberOfSteps = CalculateRequestedSteps(
                    sourceSettings.TotalTime,
                    timeStep,
                    options.MaximumStepsPerRun);

                SimulationSettings studySettings = CreateStudySettings(sourceSettings, timeStep);

                foreach (SimulationMethod method in MethodsInStudyOrder)
                {
                    SimulationTimingStatistics kernelTiming = MeasureKernel(method, studySettings, numberOfSteps, options);
                    SimulationResult measuredResult;
                    SimulationTimingStatistics fullRunTiming = MeasureFullRun(
                        method,
                        studySettings,
                        options,
                        out measuredResult);

                    // Step, sample and accuracy figures come from the last timed full run, which
                    // measuredResult holds after MeasureFullRun returns.
                    points.Add(new SimulationBenchmarkPoint(
                        method,
                        timeStep,
                        measuredResult.CompletedSteps,
                        measuredResult.Samples.Count,
                        CalculateAccelerationEvaluations(method, measuredResult.CompletedSteps),
                        CalculateExactStateEvaluations(method, measuredResult.CompletedSteps),
                        options.WarmupRuns,
                        kernelTiming,
                        fullRunTiming,
                        measuredResult.MaxPositionError,
                        measuredResult.RootMeanSquarePositionError,
                        measuredResult.MaxAbsoluteEnergyErrorPercent));
                }
            }

            return new SimulationBenchmarkStudy(sourceSettings, points);
        }

        /// <summary>
        /// Throws when the step count exceeds maximumStepsPerRun; otherwise the count is truncated
        /// to int for the kernel loop.
        /// </summary>
        private static int CalculateRequestedSteps(double totalTime, double timeStep, int maximumStepsPerRun)
        {
            // The runner's own count, so kernel and full-run trials take the same steps.
            double requestedSteps = SimulationRunner.CalculateStepCount(totalTime, timeStep);

            if (requestedSteps > maximumStepsPerRun)
            {
                throw new ArgumentOutOfRangeException(
                    "timeStep",
                    "The performance study would require " + requestedSteps.ToString() +
                    " steps for dt=" + timeStep.ToString() +
                    ", exceeding the interactive safety limit of " + maximumStepsPerRun.ToString() + ".");
            }

            return (int)requestedSteps;
        }

        private static SimulationSettings CreateStudySettings(
            SimulationSettings source,
            double timeStep)
        {
            // Early stopping is intentionally disabled. Otherwise large time steps could stop after
            // different numbers of steps and make the performance comparison invalid.
            return new SimulationSettings(
                source.Mass,
                source.SpringConstant,
                source.InitialPosition,
                source.InitialVelocity,
                timeStep,
                source.TotalTime,
                source.ErrorThreshold,
                false);
        }

        /// <summary>
        /// Runs WarmupRuns untimed trials, then MeasuredRuns timed ones, each starting from the
        /// initial conditions, and reduces the timings with SimulationTimingStatistics.
        /// </summary>
        private static SimulationTimingStatistics MeasureKernel(
            SimulationMethod method,
            SimulationSettings settings,
            int numberOfSteps,
            SimulationBenchmarkOptions options)
        {
            for (int i = 0; i < options.WarmupRuns; i++)
                RunKernelTrial(method, settings, numberOfSteps);

            double[] elapsedMilliseconds = new double[options.MeasuredRuns];

            for (int i = 0; i < elapsedMilliseconds.Length; i++)
            {
                long before = Stopwatch.GetTimestamp();
                OscillatorState finalState = RunKernelTrial(method, settings, numberOfSteps);
                long after = Stopwatch.GetTimestamp();

                // Uses the final state, so the result of each timed trial is consumed and the
                // stepping work is not left unused.
                GC.KeepAlive(finalState.Position + finalState.Velocity + finalState.Time);
                elapsedMilliseconds[i] = TimestampsToMilliseconds(after - before);
            }

            return SimulationTimingStatistics.Create(elapsedMilliseconds);
        }

        /// <summary>
        /// Same warm-up and timing pattern as MeasureKernel, but each trial is a complete
        /// SimulationRunner run; the result of the last timed run is returned through
        /// measuredResult.
        /// </summary>
        private SimulationTimingStatistics MeasureFullRun(
            SimulationMethod method,
            SimulationSettings settings,
            SimulationBenchmarkOptions options,
            out SimulationResult measuredResult)
        {
            for (int i = 0; i < options.WarmupRuns; i++)
                simulationRunner.Run(method, settings);

            double[] elapsedMilliseconds = new double[options.MeasuredRuns];
            measuredResult = null;

            for (int i = 0; i < elapsedMilliseconds.Length; i++)
            {
                long before = Stopwatch.GetTimestamp();
                measuredResult = simulationRunner.Run(method, settings);
                long after = Stopwatch.GetTimestamp();

                elapsedMilliseconds[i] = TimestampsToMilliseconds(after - before);
            }

            return SimulationTimingStatistics.Create(elapsedMilliseconds);
        }

        /// <summary>
        /// Steps from time 0 without storing samples. Each target time is step times dt, capped at
        /// TotalTime, rather than a running sum, and the integrator receives the gap to that
        /// target. With dt 0.3, TotalTime 1.0 and four steps, the targets are 0.3, 0.6, 0.9 and
        /// 1.0, so the last step is 0.1 long.
        /// </summary>
        private static OscillatorState RunKernelTrial(
            SimulationMethod method,
            SimulationSettings settings,
            int numberOfSteps)
        {
            var state = new OscillatorState(0.0, settings.InitialPosition, settings.InitialVelocity);
            // The exact method gets no integrator, and the loop never calls Step for it.
            IOscillatorIntegrator integrator = method == SimulationMethod.Exact
                ? null
                : SimulationRunner.CreateIntegrator(method);

            for (int step = 1; step <= numberOfSteps; step++)
            {
                double absoluteTime = Math.Min(step * settings.TimeStep, settings.TotalTime);

                if (method == SimulationMethod.Exact)
                {
                    // Evaluated directly from the initial conditions at the target time, so the
                    // previous state plays no part.
                    state = OscillatorMath.ExactState(
                        absoluteTime,
                        settings.InitialPosition,
                        settings.InitialVelocity,
                        settings.Mass,
                        settings.SpringConstant);
                }
                else
                {
                    state = integrator.Step(
                        state,
                        absoluteTime - state.Time,
                        settings.Mass,
                        settings.SpringConstant);
                }
            }

            return state;
        }

        /// <summary>
        /// Acceleration calls per step match the integrators: one for both Euler variants, two for
        /// Verlet, four for RK4 and none for the exact solution. The product is taken in long, so
        /// 1,000 RK4 steps give 4,000 without int overflow.
        /// </summary>
        private static long CalculateAccelerationEvaluations(SimulationMethod method, int completedSteps)
        {
            int evaluationsPerStep;

            switch (method)
            {
                case SimulationMethod.Exact:
                    evaluationsPerStep = 0;
                    break;

                case SimulationMethod.ExplicitEuler:
                case SimulationMethod.SymplecticEuler:
                    evaluationsPerStep = 1;
                    break;

                case SimulationMethod.VelocityVerlet:
                    evaluationsPerStep = 2;
                    break;

                case SimulationMethod.RungeKutta4:
                    evaluationsPerStep = 4;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("method");
            }

            return (long)completedSteps * evaluationsPerStep;
        }

        /// <summary>
        /// With 100 completed steps this gives 201 for the exact method and 101 for each of the
        /// others.
        /// </summary>
        private static long CalculateExactStateEvaluations(SimulationMethod method, int completedSteps)
        {
            // The initial sample plus one exact reference state per completed step.
            // The exact method also evaluates its own state analytically at every step.
            return method == SimulationMethod.Exact
                ? 1L + 2L * completedSteps
                : 1L + completedSteps;
        }

        /// <summary>
        /// Converts Stopwatch ticks to milliseconds; at 10,000,000 ticks per second, a difference
        /// of 25,000 ticks is 2.5 ms. Multiplying by 1000.0 first makes the division floating
        /// point.
        /// </summary>
        private static double TimestampsToMilliseconds(long timestampDifference)
        {
            return 1000.0 * timestampDifference / Stopwatch.Frequency;
        }
    }
}
