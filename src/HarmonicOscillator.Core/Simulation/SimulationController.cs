using System;
using System.Collections.Generic;

namespace HarmonicOscillator.Core.Simulation
{
    /// <summary>
    /// Runs every method once on one set of settings and plays the results back: simulated time
    /// runs one second per second while Playing.
    /// </summary>
    public sealed class SimulationController
    {
        private readonly SimulationResult exactResult;
        private double playbackTime;

        public SimulationSettings Settings { get; }

        /// <summary>
        /// One result per method, in SimulationMethod order.
        /// </summary>
        public IReadOnlyList<SimulationResult> Results { get; }

        public SimulationPlaybackState State { get; private set; }
        public int CurrentStepIndex { get; private set; }

        /// <summary>
        /// The last step of the run, ceil(T / dt); the exact method always reaches it.
        /// </summary>
        public int FinalStepIndex => exactResult.CompletedSteps;

        public SimulationController(SimulationSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));

            var runner = new SimulationRunner();
            var results = new List<SimulationResult>();

            foreach (SimulationMethod method in Enum.GetValues(typeof(SimulationMethod)))
            {
                results.Add(runner.Run(method, settings));
            }

            Results = results.AsReadOnly();
            exactResult = GetResult(SimulationMethod.Exact);
            State = SimulationPlaybackState.Ready;
        }

        /// <summary>
        /// Does nothing once playback has completed; Reset starts it over.
        /// </summary>
        public void Play()
        {
            if (State != SimulationPlaybackState.Completed)
            {
                State = SimulationPlaybackState.Playing;
            }
        }

        public void Pause()
        {
            if (State == SimulationPlaybackState.Playing)
            {
                State = SimulationPlaybackState.Paused;
            }
        }

        /// <summary>
        /// Moves one step forward and pauses there, or completes at the final step.
        /// </summary>
        public void Step()
        {
            if (CurrentStepIndex >= FinalStepIndex)
            {
                return;
            }

            MoveTo(CurrentStepIndex + 1);
            playbackTime = exactResult.Samples[CurrentStepIndex].State.Time;

            if (State != SimulationPlaybackState.Completed)
            {
                State = SimulationPlaybackState.Paused;
            }
        }

        public void Reset()
        {
            CurrentStepIndex = 0;
            playbackTime = 0.0;
            State = SimulationPlaybackState.Ready;
        }

        /// <summary>
        /// While Playing, adds the elapsed seconds to the simulated time and shows the last step
        /// whose time is not after it.
        /// </summary>
        public void AdvancePlayback(double elapsedSeconds)
        {
            if (double.IsNaN(elapsedSeconds) || elapsedSeconds < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(elapsedSeconds));
            }

            if (State != SimulationPlaybackState.Playing)
            {
                return;
            }

            playbackTime += elapsedSeconds;
            int stepIndex = CurrentStepIndex;

            while (stepIndex < FinalStepIndex &&
                   exactResult.Samples[stepIndex + 1].State.Time <= playbackTime)
            {
                stepIndex++;
            }

            MoveTo(stepIndex);
        }

        public SimulationResult GetResult(SimulationMethod method)
        {
            foreach (SimulationResult result in Results)
            {
                if (result.Method == method)
                {
                    return result;
                }
            }

            throw new ArgumentOutOfRangeException(nameof(method));
        }

        /// <summary>
        /// A method that stopped early keeps showing its last sample.
        /// </summary>
        public SimulationSample GetCurrentSample(SimulationMethod method)
        {
            SimulationResult result = GetResult(method);
            return result.Samples[Math.Min(CurrentStepIndex, result.Samples.Count - 1)];
        }

        private void MoveTo(int stepIndex)
        {
            CurrentStepIndex = stepIndex;

            if (stepIndex == FinalStepIndex)
            {
                State = SimulationPlaybackState.Completed;
            }
        }
    }
}
