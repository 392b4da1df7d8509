/*
 * Advances the oscillator one step with the classical fourth-order Runge-Kutta scheme. Velocity
 * serves as the rate of change of position, and the acceleration from OscillatorMath as the rate
 * of change of velocity. Four stages are evaluated from the same starting state and blended with
 * weights 1, 2, 2, 1 divided by 6.
 */
namespace HarmonicOscillator.Core.Numerics
{
    public sealed class RungeKutta4Integrator : IOscillatorIntegrator
    {
        public OscillatorState Step(
            OscillatorState currentState,
            double timeStep,
            double mass,
            double springConstant)
        {
            IntegrationValidation.ValidateTimeStep(timeStep);

            double position1 = currentState.Position;
            double velocity1 = currentState.Velocity;

            double acceleration1 = OscillatorMath.Acceleration(
                position1,
                mass,
                springConstant);

            // Stage 2 takes half a step with the stage-1 slopes, and stage 3 repeats the half step
            // from the start with the stage-2 slopes. Stage 4 takes a full step with the stage-3
            // slopes. Each stage restarts from position1 and velocity1, not from the previous
            // stage.
            double position2 =
                position1 + 0.5 * timeStep * velocity1;

            double velocity2 =
                velocity1 + 0.5 * timeStep * acceleration1;

            double acceleration2 = OscillatorMath.Acceleration(
                position2,
                mass,
                springConstant);

            double position3 =
                position1 + 0.5 * timeStep * velocity2;

            double velocity3 =
                velocity1 + 0.5 * timeStep * acceleration2;

            double acceleration3 = OscillatorMath.Acceleration(
                position3,
                mass,
                springConstant);

            double position4 =
                position1 + timeStep * velocity3;

            double velocity4 =
                velocity1 + timeStep * acceleration3;

            // Fourth and last acceleration call, so each step costs four evaluations, the count
            // the benchmark runner assumes for this method.
            double acceleration4 = OscillatorMath.Acceleration(
                position4,
                mass,
                springConstant);

            double nextPosition =
                position1 + timeStep / 6.0 *
                (
                    velocity1 +
                    2.0 * velocity2 +
                    2.0 * velocity3 +
                    velocity4
                );

            double nextVelocity =
                velocity1 + timeStep / 6.0 *
                (
                    acceleration1 +
                    2.0 * acceleration2 +
                    2.0 * acceleration3 +
                    acceleration4
                );

            return new OscillatorState(
                currentState.Time + timeStep,
                nextPosition,
                nextVelocity);
        }
    }
}
