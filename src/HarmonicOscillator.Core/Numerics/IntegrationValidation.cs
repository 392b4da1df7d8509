/*
 * Shared guard that each integrator calls before stepping; it rejects zero, negative, NaN and
 * infinite time steps. The separate NaN test is needed because NaN <= 0.0 is false.
 */
using System;

namespace HarmonicOscillator.Core.Numerics
{
    internal static class IntegrationValidation
    {
        internal static void ValidateTimeStep(double timeStep)
        {
            if (timeStep <= 0.0 ||
                double.IsNaN(timeStep) ||
                double.IsInfinity(timeStep))
            {
                throw new ArgumentOutOfRangeException(
                    "timeStep",
                    "Time step must be finite and greater than zero.");
            }
        }
    }
}
