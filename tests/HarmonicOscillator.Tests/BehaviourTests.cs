/*
 * Tests the Unity-side components by adding them to a bare GameObject and driving frames with
 * RunFrame, with keyboard state set directly on Keyboard.current. They check that Mover moves
 * along x while an arrow is held, and that SimulationControllerBehaviour builds its controller
 * from the default settings and advances only after Play. They also check that it keeps its
 * controller when Configure throws, and that it raises PresentationChanged only when the playback
 * state or the shown step actually changes.
 */
using System;
using HarmonicOscillator.Core.Simulation;
using HarmonicOscillator.Unity.Simulation;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class BehaviourTests
    {
        [Fact]
        public void Mover_MovesOneUnitPerSecondWhileAnArrowIsHeld()
        {
            var gameObject = new GameObject();
            gameObject.AddComponent<Mover>();

            Keyboard.current.rightArrowKey.isPressed = true;
            // Thirty frames of 0.02 s hold the key for 0.6 s, so at one unit per second x should
            // reach 0.6.
            for (int frame = 0; frame < 30; frame++)
            {
                gameObject.RunFrame(0.02f);
            }

            // Compared to four decimals because thirty float additions of 0.02 need not land
            // exactly on 0.6.
            Assert.Equal(0.6f, gameObject.transform.position.x, 4);

            // With both arrows held for half a second, x must not move, so opposite arrows cancel
            // out.
            Keyboard.current.leftArrowKey.isPressed = true;
            gameObject.RunFrame(0.5f);
            // Both keys are released because Keyboard.current is static and held keys would carry
            // into later tests.
            Keyboard.current.rightArrowKey.isPressed = false;
            Keyboard.current.leftArrowKey.isPressed = false;

            Assert.Equal(0.6f, gameObject.transform.position.x, 4);
            // Arrow input moves only along x; z stays exactly zero.
            Assert.Equal(0f, gameObject.transform.position.z);
        }

        [Fact]
        public void SimulationComponent_BuildsFromItsFieldsAndAdvancesWhilePlaying()
        {
            var gameObject = new GameObject();
            SimulationControllerBehaviour behaviour = gameObject.AddComponent<SimulationControllerBehaviour>();

            SimulationSettings settings = behaviour.Controller.Settings;
            SimulationSettings defaults = SimulationSettingsDefaults.Create();
            Assert.Equal(defaults.TimeStep, settings.TimeStep);
            Assert.Equal(defaults.TotalTime, settings.TotalTime);
            Assert.Equal(defaults.ErrorThreshold, settings.ErrorThreshold);

            // Before Play a half-second frame leaves the step index at 0, so the component starts
            // paused.
            gameObject.RunFrame(0.5f);
            Assert.Equal(0, behaviour.Controller.CurrentStepIndex);

            behaviour.Play();
            gameObject.RunFrame(0.5f);
            // Half a second of playback at the default 0.1 s time step is 5 steps.
            Assert.Equal(5, behaviour.Controller.CurrentStepIndex);
        }

        [Fact]
        public void SimulationComponent_KeepsItsControllerWhenConfigureIsRefused()
        {
            var gameObject = new GameObject();
            SimulationControllerBehaviour behaviour = gameObject.AddComponent<SimulationControllerBehaviour>();
            SimulationController before = behaviour.Controller;

            // A null settings object is refused before anything is rebuilt.
            Assert.Throws<ArgumentNullException>(() => behaviour.Configure(null));

            // The very same controller instance survives the refused call.
            Assert.Same(before, behaviour.Controller);
        }

        [Fact]
        public void SimulationComponent_RaisesPresentationChangedOnlyOnAChange()
        {
            var gameObject = new GameObject();
            SimulationControllerBehaviour behaviour = gameObject.AddComponent<SimulationControllerBehaviour>();
            int raised = 0;
            behaviour.PresentationChanged += () => raised++;

            // Pausing while already paused and advancing while paused change nothing, so no event
            // is raised.
            behaviour.Pause();
            behaviour.AdvancePlayback(1.0);
            Assert.Equal(0, raised);

            behaviour.Play();
            Assert.Equal(1, raised);
            // 0.05 s is only half of a 0.1 s step, so the shown step does not change and no event
            // fires.
            behaviour.AdvancePlayback(0.05);
            Assert.Equal(1, raised);
            // The second 0.05 s completes the step, which counts as a change.
            behaviour.AdvancePlayback(0.05);
            Assert.Equal(2, raised);

            // Configure rebuilds the run even with unchanged settings, and that rebuild counts as
            // a change.
            behaviour.Configure(behaviour.Controller.Settings);
            Assert.Equal(3, raised);
        }
    }
}
