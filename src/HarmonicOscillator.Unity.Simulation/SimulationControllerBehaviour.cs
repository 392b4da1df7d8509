/*
 * Wraps a core SimulationController in a MonoBehaviour and drives it from the frame loop. Awake
 * builds settings from the serialized fields and creates the controller, Start can begin playback,
 * and Update passes each frame's delta time into AdvancePlayback. Each playback command first
 * initializes if needed, then records the step index and playback state, delegates to the
 * controller, and raises PresentationChanged only if either value changed. Configure swaps in a
 * new controller and writes its settings back into the serialized fields. The execution order of
 * -100 makes Awake run before components at the default order.
 */
using System;
using UnityEngine;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Unity.Simulation
{
    /// <summary>
    /// Unity adapter around the plain C# simulation core.
    ///
    /// This MonoBehaviour does not calculate the oscillator state itself.
    /// It owns and delegates to a Core SimulationController instance.
    ///
    /// Responsibility split:
    /// - SimulationControllerBehaviour: Unity input/lifecycle/adaptation.
    /// - SimulationController: playback state and selected result orchestration.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-100)]
    public sealed class SimulationControllerBehaviour : MonoBehaviour
    {
        [Header("Physical parameters")]
        [SerializeField] private double mass = 1.0;
        [SerializeField] private double springConstant = 1.0;

        [Header("Initial conditions")]
        [SerializeField] private double initialPosition = 1.0;
        [SerializeField] private double initialVelocity = 0.0;

        [Header("Simulation settings")]
        [SerializeField] private double timeStep = 0.1;
        [SerializeField] private double totalTime = 60.0;
        [SerializeField] private double errorThreshold = 0.15;
        [SerializeField] private bool stopWhenErrorExceedsThreshold = true;

        [Header("Playback")]
        [SerializeField] private bool playOnStart = false;

        /// <summary>
        /// Configure always raises this. Playback commands raise it only when the step index or the
        /// playback state changed. GetResult and GetCurrentSample never raise it.
        /// </summary>
        public event Action PresentationChanged;

        public SimulationController Controller { get; private set; }

        /// <summary>
        /// This becomes true only after Configure has stored a controller, which happens only once
        /// the SimulationController constructor has returned.
        /// </summary>
        public bool IsInitialized => Controller != null;

        private void Awake()
        {
            InitializeFromInspector();
        }

        private void Start()
        {
            if (playOnStart)
            {
                Play();
            }
        }

        private void Update()
        {
            // Without this guard, AdvancePlayback would call EnsureInitialized and try to build a
            // controller again on every frame after a failed Awake.
            if (!IsInitialized)
            {
                return;
            }

            // Time.deltaTime is a float scaled by Time.timeScale and is widened to double here, so
            // a time scale of zero stops playback from advancing.
            AdvancePlayback(Time.deltaTime);
        }

        public void InitializeFromInspector()
        {
            SimulationSettings settings = new SimulationSettings(
                mass: mass,
                springConstant: springConstant,
                initialPosition: initialPosition,
                initialVelocity: initialVelocity,
                timeStep: timeStep,
                totalTime: totalTime,
                errorThreshold: errorThreshold,
                stopWhenErrorExceedsThreshold: stopWhenErrorExceedsThreshold);

            Configure(settings);
        }

        public void Configure(SimulationSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // The controller is built before any state changes. If the constructor throws on the
            // given settings, the serialized fields and the current Controller stay as they were.
            SimulationController controller = new SimulationController(settings);

            CopySettingsToSerializedFields(settings);
            Controller = controller;

            // This is raised without any comparison because a new controller can produce different
            // results even at the same step index and state.
            RaisePresentationChanged();
        }

        public void Play()
        {
            EnsureInitialized();

            // These values are recorded before delegating, so the comparison afterwards reflects
            // only what the call itself changed.
            int previousStepIndex = Controller.CurrentStepIndex;
            SimulationPlaybackState previousState = Controller.State;

            Controller.Play();

            RaiseIfPresentationChanged(previousStepIndex, previousState);
        }

        public void Pause()
        {
            EnsureInitialized();

            int previousStepIndex = Controller.CurrentStepIndex;
            SimulationPlaybackState previousState = Controller.State;

            Controller.Pause();

            RaiseIfPresentationChanged(previousStepIndex, previousState);
        }

        public void Step()
        {
            EnsureInitialized();

            int previousStepIndex = Controller.CurrentStepIndex;
            SimulationPlaybackState previousState = Controller.State;

            Controller.Step();

            RaiseIfPresentationChanged(previousStepIndex, previousState);
        }

        public void ResetPlayback()
        {
            EnsureInitialized();

            int previousStepIndex = Controller.CurrentStepIndex;
            SimulationPlaybackState previousState = Controller.State;

            Controller.Reset();

            RaiseIfPresentationChanged(previousStepIndex, previousState);
        }

        public void AdvancePlayback(double elapsedSeconds)
        {
            EnsureInitialized();

            int previousStepIndex = Controller.CurrentStepIndex;
            SimulationPlaybackState previousState = Controller.State;

            Controller.AdvancePlayback(elapsedSeconds);

            RaiseIfPresentationChanged(previousStepIndex, previousState);
        }

        public SimulationResult GetResult(SimulationMethod method)
        {
            EnsureInitialized();
            return Controller.GetResult(method);
        }

        public SimulationSample GetCurrentSample(SimulationMethod method)
        {
            EnsureInitialized();
            return Controller.GetCurrentSample(method);
        }

        /// <summary>
        /// This lazy setup lets public commands work even if they are called before this
        /// component's Awake has run.
        /// </summary>
        private void EnsureInitialized()
        {
            if (!IsInitialized)
            {
                InitializeFromInspector();
            }
        }

        /// <summary>
        /// Keeping the fields in sync means that a later InitializeFromInspector rebuilds the
        /// settings last passed to Configure, not older inspector values.
        /// </summary>
        private void CopySettingsToSerializedFields(SimulationSettings settings)
        {
            mass = settings.Mass;
            springConstant = settings.SpringConstant;

            initialPosition = settings.InitialPosition;
            initialVelocity = settings.InitialVelocity;

            timeStep = settings.TimeStep;
            totalTime = settings.TotalTime;
            errorThreshold = settings.ErrorThreshold;
            stopWhenErrorExceedsThreshold = settings.StopWhenErrorExceedsThreshold;
        }

        private void RaiseIfPresentationChanged(
            int previousStepIndex,
            SimulationPlaybackState previousState)
        {
            // For example, calling Pause while already paused at step 5 leaves both the index and
            // the state unchanged, so no event is raised.
            if (Controller.CurrentStepIndex != previousStepIndex ||
                Controller.State != previousState)
            {
                RaisePresentationChanged();
            }
        }

        private void RaisePresentationChanged()
        {
            // The null-conditional call makes this a no-op when nothing has subscribed.
            PresentationChanged?.Invoke();
        }
    }
}
