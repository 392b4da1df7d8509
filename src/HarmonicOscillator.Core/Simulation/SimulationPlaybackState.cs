/*
 * Playback states of a simulation, numbered explicitly from zero to three.
 */
namespace HarmonicOscillator.Core.Simulation
{
    public enum SimulationPlaybackState
    {
        Ready = 0,
        Playing = 1,
        Paused = 2,
        Completed = 3
    }
}
