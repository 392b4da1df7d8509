/*
 * Checks and stores the physical and numerical parameters of one run. Mass, spring constant, time
 * step, total time and error threshold must be finite and greater than zero; the initial position
 * and velocity only need to be finite. The ratio of total time to time step may not call for more
 * steps than MaximumStepCount. The checks run in argument order, so the first bad value is the one
 * the exception names.
 */
using System;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// Immutable parameters of one run. The constructor holds every range rule, and a rejected
    /// value throws ArgumentOutOfRangeException under its own parameter name.
    /// </summary>
    public sealed class SimulationSettings
    {
        /// <summary>
        /// The largest number of steps, ceil(totalTime / timeStep), that one run may take.
        /// </summary>
        public const int MaximumStepCount = 200000;

        public double Mass { get; }
        public double SpringConstant { get; }
        public double InitialPosition { get; }
        public double InitialVelocity { get; }
        public double TimeStep { get; }
        public double TotalTime { get; }
        public double ErrorThreshold { get; }
        public bool StopWhenErrorExceedsThreshold { get; }

        public SimulationSettings(
            double mass,
            double springConstant,
            double initialPosition,
            double initialVelocity,
            double timeStep,
            double totalTime,
            double errorThreshold,
            bool stopWhenErrorExceedsThreshold)
        {
            ValidatePositive(mass, nameof(mass));
            ValidatePositive(springConstant, nameof(springConstant));
            ValidateFinite(initialPosition, nameof(initialPosition));
            ValidateFinite(initialVelocity, nameof(initialVelocity));
            ValidatePositive(timeStep, nameof(timeStep));
            ValidatePositive(totalTime, nameof(totalTime));
            ValidatePositive(errorThreshold, nameof(errorThreshold));

            // Runs after the positivity checks, so the quotient is finite and positive; totalTime
            // 60 with timeStep 0.0002 needs 300000 steps, which is over the limit and is reported
            // against timeStep.
            if (Math.Ceiling(totalTime / timeStep) > MaximumStepCount)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(timeStep),
                    "The run would need more than " + MaximumStepCount + " steps; use a larger time step or a shorter total time.");
            }

            Mass = mass;
            SpringConstant = springConstant;
            InitialPosition = initialPosition;
            InitialVelocity = initialVelocity;
            TimeStep = timeStep;
            TotalTime = totalTime;
            ErrorThreshold = errorThreshold;
            StopWhenErrorExceedsThreshold = stopWhenErrorExceedsThreshold;
        }

        /// <summary>
        /// Rejects NaN and both infinities under the parameter's own name.
        /// </summary>
        private static void ValidateFinite(double value, string parameterName)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentOutOfRangeException(parameterName, "The value must be a finite number.");
            }
        }

        /// <summary>
        /// Calls ValidateFinite first because every comparison with NaN is false, so NaN would
        /// otherwise get past the &lt;= 0.0 test; positive infinity is caught there too.
        /// </summary>
        private static void ValidatePositive(double value, string parameterName)
        {
            ValidateFinite(value, parameterName);

            if (value <= 0.0)
            {
                throw new ArgumentOutOfRangeException(parameterName, "The value must be greater than zero.");
            }
        }
    }
}
