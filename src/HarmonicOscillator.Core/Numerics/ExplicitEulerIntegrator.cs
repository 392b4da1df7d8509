/*
 * Advances the oscillator one step with the explicit Euler rule, where the new position and the
 * new velocity are both computed only from the state at the start of the step.
 */
namespace HarmonicOscillator.Core.Numerics
{
    public sealed class ExplicitEulerIntegrator : IOscillatorIntegrator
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

            // Uses the old velocity, not nextVelocity; using the new one would give the symplectic
            // variant. With x=1, v=0, dt=0.1 and an acceleration of -1 there, the step gives x=1
            // and v=-0.1.
            double nextPosition =
                currentState.Position +
                currentState.Velocity * timeStep;

            double nextVelocity =
                currentState.Velocity +
                currentAcceleration * timeStep;

            return new OscillatorState(nextTime, nextPosition, nextVelocity);
        }
    }
}
