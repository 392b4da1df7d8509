/*
 * Holds the outcome of a benchmark run: the settings it started from and a read-only list of
 * measured points. It also lets callers pick the point for a method whose time step lies nearest a
 * given one.
 */
using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Core.Performance
{
    public sealed class SimulationBenchmarkStudy
    {
        public SimulationSettings SourceSettings { get; private set; }
        public IReadOnlyList<SimulationBenchmarkPoint> Points { get; private set; }

        internal SimulationBenchmarkStudy(
            SimulationSettings sourceSettings,
            List<SimulationBenchmarkPoint> points)
        {
            if (sourceSettings == null)
                throw new ArgumentNullException("sourceSettings");

            if (points == null || points.Count == 0)
                throw new ArgumentException("A benchmark study needs at least one point.", "points");

            SourceSettings = sourceSettings;
            // Copies the list, so later changes to the caller's list do not reach Points.
            Points = new List<SimulationBenchmarkPoint>(points).AsReadOnly();
        }

        /// <summary>
        /// Scans only points of the given method and keeps the smallest absolute time-step
        /// difference. The strict &lt; keeps the earlier point on a tie, so with steps 0.25 and
        /// 0.75 and a reference of 0.5 the 0.25 point wins. Throws when the method has no points.
        /// </summary>
        public SimulationBenchmarkPoint FindClosestPoint(
            SimulationMethod method,
            double referenceTimeStep)
        {
            SimulationBenchmarkPoint closest = null;
            double smallestDifference = double.PositiveInfinity;

            foreach (SimulationBenchmarkPoint point in Points)
            {
                if (point.Method != method)
                    continue;

                double difference = Math.Abs(point.TimeStep - referenceTimeStep);

                if (difference < smallestDifference)
                {
                    closest = point;
                    smallestDifference = difference;
                }
            }

            if (closest == null)
                throw new ArgumentOutOfRangeException("method", "The benchmark study does not contain this method.");

            return closest;
        }
    }
}
