using HarmonicOscillator.Unity.Simulation;
using HarmonicOscillator.Unity.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Tests
{
    /// <summary>
    /// The scene as the player builds it: the simulation component, the panel and the main view on
    /// one object, after its first frame.
    /// </summary>
    internal sealed class Laboratory
    {
        public Laboratory()
        {
            GameObject = new GameObject("Laboratory");
            Simulation = GameObject.AddComponent<SimulationControllerBehaviour>();
            GameObject.AddComponent<PanelRenderer>();
            GameObject.AddComponent<MainViewBehaviour>();
            GameObject.RunFrame(1f / 60f);
        }

        public GameObject GameObject { get; }

        public SimulationControllerBehaviour Simulation { get; }

        public VisualElement Root => GameObject.GetComponent<PanelRenderer>().rootVisualElement;

        public string Status => Q<Label>("status-label").text;

        public T Q<T>(string name = null) where T : VisualElement => Root.Q<T>(name);

        public void Click(string name) => Q<Button>(name).Click();

        public void Set(string name, string value) => Q<BaseField<string>>(name).value = value;

        public void Set(string name, bool value) => Q<Toggle>(name).value = value;

        public void RunFrames(int count, float seconds)
        {
            for (int frame = 0; frame < count; frame++)
            {
                GameObject.RunFrame(seconds);
            }
        }

        /// <summary>
        /// Shown when neither it nor any element above it is hidden.
        /// </summary>
        public static bool IsShown(VisualElement element)
        {
            for (; element != null; element = element.parent)
            {
                if (element.style.display.value == DisplayStyle.None)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
