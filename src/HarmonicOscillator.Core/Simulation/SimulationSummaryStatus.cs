/*
 * Status values for a simulation summary, numbered explicitly from zero to three.
 */
namespace HarmonicOscillator.Core.Simulation
{
    public enum SimulationSummaryStatus
    {
        Ready = 0,
        Running = 1,
        StoppedEarly = 2,
        Completed = 3
    }
}
