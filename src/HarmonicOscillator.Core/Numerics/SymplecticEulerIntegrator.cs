/*
 * Advances the oscillator one step with symplectic Euler: velocity is updated first from the
 * current acceleration, then position moves with that new velocity.
 */
namespace HarmonicOscillator.Core.Numerics
{
    public sealed class SymplecticEulerIntegrator : IOscillatorIntegrator
    {
        public OscillatorState Step(
            OscillatorState currentState,
            double timeStep,
            double mass,
            double springConstant)
        {
            IntegrationValidation.ValidateTimeStep(timeStep);

            double currentAcceleration = OscillatorMath.Acceleration(
                currentState.Position,
                mass,
                springConstant);

            double nextTime = currentState.Time + timeStep;

            double nextVelocity =
                currentState.Velocity + currentAcceleration * timeStep;

            // Must use nextVelocity. Swapping the two updates, or using the old velocity here,
            // would give the explicit Euler step instead.
            double nextPosition =
                currentState.Position + nextVelocity * timeStep;

            return new OscillatorState(
                nextTime,
                nextPosition,
                nextVelocity);
        }
    }
}
