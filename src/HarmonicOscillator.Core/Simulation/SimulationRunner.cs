using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Numerics;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// Runs one method over the settings' horizon and records a sample per step against the
    /// exact state.
    /// </summary>
    public sealed class SimulationRunner
    {
        /// <summary>
        /// Takes ceil(T / dt) steps, the last one shortened to end at T. A numerical method with
        /// StopWhenErrorExceedsThreshold stops after the first sample whose |position error|
        /// passes the threshold, and that sample is kept; Exact never stops.
        /// </summary>
        public SimulationResult Run(SimulationMethod method, SimulationSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            IOscillatorIntegrator integrator = method == SimulationMethod.Exact
                ? null
                : CreateIntegrator(method);

            int numberOfSteps = (int)CalculateStepCount(settings.TotalTime, settings.TimeStep);
            var state = new OscillatorState(0.0, settings.InitialPosition, settings.InitialVelocity);
            double initialEnergy = CalculateEnergy(state, settings);
            var samples = new List<SimulationSample>(numberOfSteps + 1);
            samples.Add(CreateSample(0, state, state, initialEnergy, settings));
            bool stoppedEarly = false;

            for (int step = 1; step <= numberOfSteps; step++)
            {
                // Time comes from the step number, clamped to the horizon, as in the benchmark's
                // kernel, so the last step is shortened and time does not drift.
                double absoluteTime = Math.Min(step * settings.TimeStep, settings.TotalTime);
                OscillatorState exactState = OscillatorMath.ExactState(
                    absoluteTime,
                    settings.InitialPosition,
                    settings.InitialVelocity,
                    settings.Mass,
                    settings.SpringConstant);

                state = integrator == null
                    ? exactState
                    : integrator.Step(
                        state,
                        absoluteTime - state.Time,
                        settings.Mass,
                        settings.SpringConstant);

                SimulationSample sample = CreateSample(step, state, exactState, initialEnergy, settings);
                samples.Add(sample);

                if (integrator != null &&
                    settings.StopWhenErrorExceedsThreshold &&
                    Math.Abs(sample.PositionError) > settings.ErrorThreshold)
                {
                    stoppedEarly = true;
                    break;
                }
            }

            return new SimulationResult(method, samples, stoppedEarly);
        }

        /// <summary>
        /// ceil(T / dt), less one when the quotient rounds up past a whole count, as 2.1 / 0.15
        /// does: the step whose time already reaches T is then the last, and no zero-length step
        /// follows it. A double, so a caller can refuse a count too large for int before a cast.
        /// </summary>
        internal static double CalculateStepCount(double totalTime, double timeStep)
        {
            double numberOfSteps = Math.Ceiling(totalTime / timeStep);
            return (numberOfSteps - 1) * timeStep >= totalTime ? numberOfSteps - 1 : numberOfSteps;
        }

        /// <summary>
        /// The integrator of a numerical method; Exact has none and throws like any unknown value.
        /// </summary>
        public static IOscillatorIntegrator CreateIntegrator(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.ExplicitEuler:
                    return new ExplicitEulerIntegrator();

                case SimulationMethod.SymplecticEuler:
                    return new SymplecticEulerIntegrator();

                case SimulationMethod.VelocityVerlet:
                    return new VelocityVerletIntegrator();

                case SimulationMethod.RungeKutta4:
                    return new RungeKutta4Integrator();

                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }

        private static SimulationSample CreateSample(
            int stepIndex,
            OscillatorState state,
            OscillatorState exactState,
            double initialEnergy,
            SimulationSettings settings)
        {
            double energy = CalculateEnergy(state, settings);
            double energyErrorPercent = initialEnergy == 0.0
                ? 0.0
                : 100.0 * (energy - initialEnergy) / initialEnergy;

            return new SimulationSample(
                stepIndex,
                state,
                energy,
                state.Position - exactState.Position,
                energyErrorPercent);
        }

        private static double CalculateEnergy(OscillatorState state, SimulationSettings settings)
        {
            return 0.5 * settings.Mass * state.Velocity * state.Velocity +
                   0.5 * settings.SpringConstant * state.Position * state.Position;
        }
    }
}
