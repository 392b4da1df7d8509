using System;
using System.Collections.Generic;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// Keeps one result's running error figures, so that moving forward through playback visits
    /// only the new samples; moving back starts over from step 0.
    /// </summary>
    public sealed class SimulationPrefixSummaryAccumulator
    {
        private int accumulatedSampleCount;
        private double maxPositionError;
        private double sumOfSquaredPositionErrors;
        private double maxAbsoluteEnergyErrorPercent;

        public SimulationResult Result { get; }

        /// <summary>
        /// How many samples have been visited in all, counting those visited again after a start
        /// over.
        /// </summary>
        public long SampleVisitCount { get; private set; }

        public SimulationPrefixSummaryAccumulator(SimulationResult result)
        {
            Result = result ?? throw new ArgumentNullException(nameof(result));
        }

        /// <summary>
        /// Covers samples 0 to the current step, or to the method's last sample when it stopped
        /// before. At the final step the figures equal the result's own.
        /// </summary>
        public SimulationPrefixSummary GetSummary(int currentStepIndex, int finalStepIndex)
        {
            if (currentStepIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(currentStepIndex));
            }

            int targetSampleCount = Math.Min(currentStepIndex, Result.CompletedSteps) + 1;

            if (targetSampleCount < accumulatedSampleCount)
            {
                accumulatedSampleCount = 0;
                maxPositionError = 0.0;
                sumOfSquaredPositionErrors = 0.0;
                maxAbsoluteEnergyErrorPercent = 0.0;
            }

            Accumulate(
                Result.Samples,
                accumulatedSampleCount,
                targetSampleCount,
                ref maxPositionError,
                ref sumOfSquaredPositionErrors,
                ref maxAbsoluteEnergyErrorPercent);

            SampleVisitCount += targetSampleCount - accumulatedSampleCount;
            accumulatedSampleCount = targetSampleCount;

            return new SimulationPrefixSummary(
                maxPositionError,
                Math.Sqrt(sumOfSquaredPositionErrors / accumulatedSampleCount),
                maxAbsoluteEnergyErrorPercent,
                accumulatedSampleCount - 1,
                GetStatus(currentStepIndex, finalStepIndex));
        }

        /// <summary>
        /// Folds samples [start, end) into the running figures; SimulationResult uses the same
        /// loop, so a summary at the final step matches the result to the last bit.
        /// </summary>
        internal static void Accumulate(
            IReadOnlyList<SimulationSample> samples,
            int start,
            int end,
            ref double maxPositionError,
            ref double sumOfSquaredPositionErrors,
            ref double maxAbsoluteEnergyErrorPercent)
        {
            for (int index = start; index < end; index++)
            {
                SimulationSample sample = samples[index];
                maxPositionError = Math.Max(maxPositionError, Math.Abs(sample.PositionError));
                sumOfSquaredPositionErrors += sample.PositionError * sample.PositionError;
                maxAbsoluteEnergyErrorPercent = Math.Max(
                    maxAbsoluteEnergyErrorPercent,
                    Math.Abs(sample.EnergyErrorPercent));
            }
        }

        private SimulationSummaryStatus GetStatus(int currentStepIndex, int finalStepIndex)
        {
            if (currentStepIndex == 0)
            {
                return SimulationSummaryStatus.Ready;
            }

            if (Result.StoppedEarly && currentStepIndex >= Result.CompletedSteps)
            {
                return SimulationSummaryStatus.StoppedEarly;
            }

            return currentStepIndex >= finalStepIndex
                ? SimulationSummaryStatus.Completed
                : SimulationSummaryStatus.Running;
        }
    }
}
