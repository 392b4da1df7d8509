/*
 * Carries the error figures, completed step count and status that
 * SimulationPrefixSummaryAccumulator.GetSummary computes for samples 0 through the shown step; it
 * only stores them, and nothing can change them after construction.
 */
namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// A method's error figures over its samples from step 0 up to the current step.
    /// </summary>
    public sealed class SimulationPrefixSummary
    {
        public double MaxPositionError { get; }
        public double RootMeanSquarePositionError { get; }
        public double MaxAbsoluteEnergyErrorPercent { get; }
        /// <summary>
        /// One less than the samples covered, so step 0 alone gives 0.
        /// </summary>
        public int CompletedSteps { get; }
        public SimulationSummaryStatus Status { get; }

        public SimulationPrefixSummary(
            double maxPositionError,
            double rootMeanSquarePositionError,
            double maxAbsoluteEnergyErrorPercent,
            int completedSteps,
            SimulationSummaryStatus status)
        {
            MaxPositionError = maxPositionError;
            RootMeanSquarePositionError = rootMeanSquarePositionError;
            MaxAbsoluteEnergyErrorPercent = maxAbsoluteEnergyErrorPercent;
            CompletedSteps = completedSteps;
            Status = status;
        }
    }
}
