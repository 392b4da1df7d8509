using HarmonicOscillator.Core.Numerics;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// One recorded step of a method, compared with the exact state at the same time.
    /// </summary>
    public sealed class SimulationSample
    {
        public int StepIndex { get; }
        public OscillatorState State { get; }

        /// <summary>
        /// m v^2 / 2 + k x^2 / 2, in joules.
        /// </summary>
        public double Energy { get; }

        /// <summary>
        /// The method's position minus the exact position, signed, in metres.
        /// </summary>
        public double PositionError { get; }

        /// <summary>
        /// 100 (E - E0) / E0, signed; 0 when the initial energy is 0.
        /// </summary>
        public double EnergyErrorPercent { get; }

        public SimulationSample(
            int stepIndex,
            OscillatorState state,
            double energy,
            double positionError,
            double energyErrorPercent)
        {
            StepIndex = stepIndex;
            State = state;
            Energy = energy;
            PositionError = positionError;
            EnergyErrorPercent = energyErrorPercent;
        }
    }
}
