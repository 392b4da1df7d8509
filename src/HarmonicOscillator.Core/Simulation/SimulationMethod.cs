/*
 * Selects a simulation's solution method; its five values are fixed integers from zero to four.
 */
namespace HarmonicOscillator.Core.Simulation
{
    public enum SimulationMethod
    {
        // The closed-form solution.
        Exact = 0,
        ExplicitEuler = 1,
        SymplecticEuler = 2,
        VelocityVerlet = 3,
        RungeKutta4 = 4
    }
}
