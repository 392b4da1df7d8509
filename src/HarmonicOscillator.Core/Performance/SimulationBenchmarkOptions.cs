using System;
using System.Collections.Generic;

namespace HarmonicOscillator.Core.Performance
{
    /// <summary>
    /// The time steps a performance study measures, how often each run is repeated, and the
    /// largest step count one run may take.
    /// </summary>
    public sealed class SimulationBenchmarkOptions
    {
        public IReadOnlyList<double> TimeSteps { get; private set; }
        public int WarmupRuns { get; private set; }

        /// <summary>
        /// At least 1, because the runner reads the result of the last measured run.
        /// </summary>
        public int MeasuredRuns { get; private set; }
        public int MaximumStepsPerRun { get; private set; }

        public SimulationBenchmarkOptions(
            IEnumerable<double> timeSteps,
            int warmupRuns,
            int measuredRuns,
            int maximumStepsPerRun)
        {
            if (timeSteps == null)
                throw new ArgumentNullException("timeSteps");

            var steps = new List<double>();

            foreach (double timeStep in timeSteps)
            {
                if (double.IsNaN(timeStep) || double.IsInfinity(timeStep) || timeStep <= 0.0)
                    throw new ArgumentOutOfRangeException("timeSteps", "Every time step must be finite and greater than zero.");

                steps.Add(timeStep);
            }

            if (steps.Count == 0)
                throw new ArgumentException("A performance study needs at least one time step.", "timeSteps");

            if (warmupRuns < 0)
                throw new ArgumentOutOfRangeException("warmupRuns");

            if (measuredRuns < 1)
                throw new ArgumentOutOfRangeException("measuredRuns", "At least one measured run is required.");

            if (maximumStepsPerRun < 1)
                throw new ArgumentOutOfRangeException("maximumStepsPerRun");

            TimeSteps = steps.AsReadOnly();
            WarmupRuns = warmupRuns;
            MeasuredRuns = measuredRuns;
            MaximumStepsPerRun = maximumStepsPerRun;
        }

        /// <summary>
        /// The main view's study: five time steps from 0.2 s down to 0.01 s.
        /// </summary>
        public static SimulationBenchmarkOptions CreateDefault()
        {
            return new SimulationBenchmarkOptions(
                new[] { 0.2, 0.1, 0.05, 0.02, 0.01 },
                1,
                5,
                100000);
        }
    }
}
