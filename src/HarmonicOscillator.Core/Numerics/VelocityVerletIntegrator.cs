/*
 * Advances the oscillator one step with velocity Verlet. Position comes from a second-order
 * expansion using the current acceleration, then velocity from the average of the accelerations at
 * the old and new positions.
 */
namespace HarmonicOscillator.Core.Numerics
{
    public sealed class VelocityVerletIntegrator : IOscillatorIntegrator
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

            double nextPosition =
                currentState.Position +
                currentState.Velocity * timeStep +
                0.5 * currentAcceleration * timeStep * timeStep;

            // Needs the new position, so it must follow the position update. This second
            // evaluation is why the benchmark runner counts two acceleration calls per Verlet
            // step.
            double nextAcceleration = OscillatorMath.Acceleration(
                nextPosition,
                mass,
                springConstant);

            double nextVelocity =
                currentState.Velocity +
                0.5 * (currentAcceleration + nextAcceleration) * timeStep;

            return new OscillatorState(
                nextTime,
                nextPosition,
                nextVelocity);
        }
    }
}
