namespace HarmonicOscillator.Core.Performance
{
    /// <summary>
    /// Declares which cost measurement a measured Pareto chart plots on its X axis.
    /// </summary>
    public enum SimulationBenchmarkCostMetric
    {
        /// <summary>
        /// Kernel time excludes the work outside the stepping loop, which full-run time includes.
        /// </summary>
        MedianKernelMilliseconds = 0,
        MedianFullRunMilliseconds = 1,
        /// <summary>
        /// This count of force evaluations does not depend on machine speed.
        /// </summary>
        AccelerationEvaluations = 2
    }

    /// <summary>
    /// Declares which numerical error measurement a measured Pareto chart plots on
    /// its Y axis.
    /// </summary>
    public enum SimulationBenchmarkErrorMetric
    {
        RootMeanSquarePositionError = 0,
        MaxPositionError = 1,
        MaxAbsoluteEnergyErrorPercent = 2
    }
}
