namespace HarmonicOscillator.Core.Numerics
{
    /// <summary>
    /// Immutable time, position and velocity of the oscillator at one instant.
    /// </summary>
    public sealed class OscillatorState
    {
        public double Time { get; }
        public double Position { get; }
        public double Velocity { get; }

        public OscillatorState(double time, double position, double velocity)
        {
            Time = time;
            Position = position;
            Velocity = velocity;
        }
    }
}
