namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// The settings a new laboratory starts with, the same as the simulation component's fields.
    /// </summary>
    public static class SimulationSettingsDefaults
    {
        public static SimulationSettings Create()
        {
            return new SimulationSettings(
                mass: 1.0,
                springConstant: 1.0,
                initialPosition: 1.0,
                initialVelocity: 0.0,
                timeStep: 0.1,
                totalTime: 60.0,
                errorThreshold: 0.15,
                stopWhenErrorExceedsThreshold: true);
        }
    }
}
