/*
 * Lists the two metrics a simulation history can show: position error and energy error in percent.
 */
namespace HarmonicOscillator.Unity.UI
{
    public enum SimulationHistoryMetric
    {
        PositionError,
        EnergyErrorPercent
    }
}
