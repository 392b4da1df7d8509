/*
 * Connects a UI Toolkit panel to the simulation. On enable it fetches the required PanelRenderer
 * and SimulationControllerBehaviour, initializes the controller from the inspector if needed and
 * registers for UI reloads. Each reload of the matching panel binds a new MainViewBinder to the
 * new root after disposing the previous one, and an exit request from the binder quits the
 * application. Disabling unregisters the callback and disposes the binder.
 */
using System;

using HarmonicOscillator.Unity.Simulation;

using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Binds the application's UI Toolkit root with the MVP presenter stack.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PanelRenderer))]
    [RequireComponent(typeof(SimulationControllerBehaviour))]
    [DefaultExecutionOrder(-50)]
    public sealed class MainViewBehaviour : MonoBehaviour
    {
        private PanelRenderer panelRenderer;
        private SimulationControllerBehaviour controllerBehaviour;
        /// <summary>
        /// At most one binder exists at a time; ReleaseBinder unsubscribes, disposes and clears it
        /// before any replacement.
        /// </summary>
        private MainViewBinder binder;

        /// <summary>
        /// Indicates whether the UI Toolkit presenter stack is currently bound.
        /// </summary>
        public bool IsBound => binder != null;

        private void OnEnable()
        {
            panelRenderer = GetComponent<PanelRenderer>();
            controllerBehaviour = GetComponent<SimulationControllerBehaviour>();

            // The controller is initialized here only if it is not already, so it is ready before
            // any binder is built against it.
            if (!controllerBehaviour.IsInitialized)
            {
                controllerBehaviour.InitializeFromInspector();
            }

            // Binding does not happen here; it waits for the renderer's reload callback to supply
            // a root element.
            panelRenderer.RegisterUIReloadCallback(OnUIReloaded);
        }

        private void OnDisable()
        {
            if (panelRenderer != null)
            {
                panelRenderer.UnregisterUIReloadCallback(OnUIReloaded);
            }

            ReleaseBinder();
        }

        /// <summary>
        /// Creates the MVP stack for a freshly loaded UXML hierarchy.
        /// </summary>
        public void Bind(VisualElement rootElement)
        {
            if (rootElement == null)
            {
                throw new ArgumentNullException(nameof(rootElement));
            }

            // Releasing first means that repeated reloads replace the binder rather than stacking
            // several on the same controller.
            ReleaseBinder();

            binder = new MainViewBinder(
                rootElement,
                controllerBehaviour,
                null,
                null);

            binder.ExitRequested += OnExitRequested;
        }

        private void OnUIReloaded(PanelRenderer source, VisualElement rootElement)
        {
            // Callbacks from other renderers and null roots are ignored.
            if (source != panelRenderer || rootElement == null)
            {
                return;
            }

            Bind(rootElement);
        }

        private void ReleaseBinder()
        {
            if (binder == null)
            {
                return;
            }

            // Unsubscribing before Dispose means that the old binder can no longer reach
            // OnExitRequested.
            binder.ExitRequested -= OnExitRequested;
            binder.Dispose();
            binder = null;
        }

        private static void OnExitRequested()
        {
            // Application.Quit is ignored when running in the Unity Editor.
            Application.Quit();
        }
    }
}
