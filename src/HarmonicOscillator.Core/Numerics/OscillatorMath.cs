using System;

namespace HarmonicOscillator.Core.Numerics
{
    /// <summary>
    /// The undamped oscillator m x'' + k x = 0: its force law and its closed-form solution.
    /// </summary>
    public static class OscillatorMath
    {
        /// <summary>
        /// Hooke's law divided by the mass: a = -k x / m.
        /// </summary>
        public static double Acceleration(double position, double mass, double springConstant)
        {
            return -springConstant * position / mass;
        }

        /// <summary>
        /// x(t) = x0 cos(wt) + (v0 / w) sin(wt) and v(t) = -x0 w sin(wt) + v0 cos(wt), with
        /// w = sqrt(k/m).
        /// </summary>
        public static OscillatorState ExactState(
            double time,
            double initialPosition,
            double initialVelocity,
            double mass,
            double springConstant)
        {
            double angularFrequency = Math.Sqrt(springConstant / mass);
            double cosine = Math.Cos(angularFrequency * time);
            double sine = Math.Sin(angularFrequency * time);

            return new OscillatorState(
                time,
                initialPosition * cosine + initialVelocity / angularFrequency * sine,
                -initialPosition * angularFrequency * sine + initialVelocity * cosine);
        }
    }
}
