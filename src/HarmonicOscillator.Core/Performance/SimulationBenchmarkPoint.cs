/*
 * Holds what a study measured for one method at one time step as a read-only record, and lets a
 * caller pull out one cost figure or one error figure by metric. A plot can then choose both axes
 * from the two metric enums without knowing the property names. Only the two timing objects are
 * checked; counts, timings and errors are otherwise stored exactly as given.
 */
using System;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Core.Performance
{
    /// <summary>
    /// What a study measured for one method at one time step: counts, timings and errors.
    /// </summary>
    public sealed class SimulationBenchmarkPoint
    {
        public SimulationMethod Method { get; private set; }
        public double TimeStep { get; private set; }
        public int CompletedSteps { get; private set; }
        public int SampleCount { get; private set; }
        public long AccelerationEvaluations { get; private set; }
        public long ExactStateEvaluations { get; private set; }
        public int WarmupRuns { get; private set; }
        public SimulationTimingStatistics KernelTiming { get; private set; }
        public SimulationTimingStatistics FullRunTiming { get; private set; }
        public double MaxPositionError { get; private set; }
        public double RootMeanSquarePositionError { get; private set; }
        public double MaxAbsoluteEnergyErrorPercent { get; private set; }

        public SimulationBenchmarkPoint(
            SimulationMethod method,
            double timeStep,
            int completedSteps,
            int sampleCount,
            long accelerationEvaluations,
            long exactStateEvaluations,
            int warmupRuns,
            SimulationTimingStatistics kernelTiming,
            SimulationTimingStatistics fullRunTiming,
            double maxPositionError,
            double rootMeanSquarePositionError,
            double maxAbsoluteEnergyErrorPercent)
        {
            // The timings are the only members dereferenced later, by GetCost, so a null here
            // would otherwise surface as a NullReferenceException when a plot asks for a median
            // timing.
            if (kernelTiming == null)
                throw new ArgumentNullException("kernelTiming");

            if (fullRunTiming == null)
                throw new ArgumentNullException("fullRunTiming");

            Method = method;
            TimeStep = timeStep;
            CompletedSteps = completedSteps;
            SampleCount = sampleCount;
            AccelerationEvaluations = accelerationEvaluations;
            ExactStateEvaluations = exactStateEvaluations;
            WarmupRuns = warmupRuns;
            KernelTiming = kernelTiming;
            FullRunTiming = fullRunTiming;
            MaxPositionError = maxPositionError;
            RootMeanSquarePositionError = rootMeanSquarePositionError;
            MaxAbsoluteEnergyErrorPercent = maxAbsoluteEnergyErrorPercent;
        }

        /// <summary>
        /// Maps a cost metric to one double so that every metric can share one axis type; the long
        /// evaluation count widens, so 1200 evaluations becomes 1200.0. Any value outside the three
        /// named members throws ArgumentOutOfRangeException.
        /// </summary>
        public double GetCost(SimulationBenchmarkCostMetric metric)
        {
            switch (metric)
            {
                case SimulationBenchmarkCostMetric.MedianKernelMilliseconds:
                    return KernelTiming.MedianMilliseconds;

                case SimulationBenchmarkCostMetric.MedianFullRunMilliseconds:
                    return FullRunTiming.MedianMilliseconds;

                case SimulationBenchmarkCostMetric.AccelerationEvaluations:
                    return AccelerationEvaluations;

                default:
                    throw new ArgumentOutOfRangeException("metric");
            }
        }

        /// <summary>
        /// Same shape as GetCost for the error axis: each of the three error metrics returns its
        /// stored figure unchanged, and any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        public double GetError(SimulationBenchmarkErrorMetric metric)
        {
            switch (metric)
            {
                case SimulationBenchmarkErrorMetric.RootMeanSquarePositionError:
                    return RootMeanSquarePositionError;

                case SimulationBenchmarkErrorMetric.MaxPositionError:
                    return MaxPositionError;

                case SimulationBenchmarkErrorMetric.MaxAbsoluteEnergyErrorPercent:
                    return MaxAbsoluteEnergyErrorPercent;

                default:
                    throw new ArgumentOutOfRangeException("metric");
            }
        }
    }
}
