/*
 * Copies one method's samples into a read-only list and computes the error figures over all of
 * them once, at construction, through the same accumulation loop that the playback summary uses.
 * CompletedSteps and FinalTime are read from the list on each call.
 */
using System;
using System.Collections.Generic;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// The samples of one method's run, the initial sample first, and the error figures over all
    /// of them.
    /// </summary>
    public sealed class SimulationResult
    {
        public SimulationMethod Method { get; }
        public IReadOnlyList<SimulationSample> Samples { get; }
        /// <summary>
        /// The initial sample is step 0, so a list of 601 samples means 600 completed steps.
        /// </summary>
        public int CompletedSteps => Samples.Count - 1;
        public bool StoppedEarly { get; }
        public double FinalTime => Samples[Samples.Count - 1].State.Time;
        public double MaxPositionError { get; }
        public double RootMeanSquarePositionError { get; }
        public double MaxAbsoluteEnergyErrorPercent { get; }

        public SimulationResult(
            SimulationMethod method,
            IList<SimulationSample> samples,
            bool stoppedEarly)
        {
            // An empty list is refused because FinalTime reads the last sample and the RMS divides
            // by the count.
            if (samples == null || samples.Count == 0)
            {
                throw new ArgumentException("A result needs at least its initial sample.", nameof(samples));
            }

            Method = method;
            Samples = new List<SimulationSample>(samples).AsReadOnly();
            StoppedEarly = stoppedEarly;

            double maxPositionError = 0.0;
            double sumOfSquaredPositionErrors = 0.0;
            double maxAbsoluteEnergyErrorPercent = 0.0;

            SimulationPrefixSummaryAccumulator.Accumulate(
                Samples,
                0,
                Samples.Count,
                ref maxPositionError,
                ref sumOfSquaredPositionErrors,
                ref maxAbsoluteEnergyErrorPercent);

            MaxPositionError = maxPositionError;
            // The divisor counts the initial sample too; squared errors summing to 0.04 over 4
            // samples give sqrt(0.01) = 0.1.
            RootMeanSquarePositionError = Math.Sqrt(sumOfSquaredPositionErrors / Samples.Count);
            MaxAbsoluteEnergyErrorPercent = maxAbsoluteEnergyErrorPercent;
        }
    }
}
