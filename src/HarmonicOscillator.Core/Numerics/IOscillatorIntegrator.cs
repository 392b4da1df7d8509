/*
 * Contract for advancing an oscillator state by one time step.
 */
namespace HarmonicOscillator.Core.Numerics
{
    public interface IOscillatorIntegrator
    {
        OscillatorState Step(
            OscillatorState currentState,
            double timeStep,
            double mass,
            double springConstant);
    }
}
