/*
 * Holds two independent method selections, one for the oscillation view and one for the analysis
 * view. The constructor checks that each one is non-empty and holds only known methods. Each
 * selection is kept both as a set for membership tests and as a read-only list sorted into the
 * shared display order. Neither selection changes after construction.
 */
using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class SimulationDisplaySettings
    {
        /// <summary>
        /// Sets drop duplicates, so a method listed twice by the caller is counted once.
        /// </summary>
        private readonly HashSet<SimulationMethod> oscillationMethods;
        private readonly HashSet<SimulationMethod> analysisMethods;
        private readonly IReadOnlyList<SimulationMethod> oscillationMethodsInDisplayOrder;
        private readonly IReadOnlyList<SimulationMethod> analysisMethodsInDisplayOrder;

        public IReadOnlyList<SimulationMethod> OscillationMethodsInDisplayOrder => oscillationMethodsInDisplayOrder;
        public IReadOnlyList<SimulationMethod> AnalysisMethodsInDisplayOrder => analysisMethodsInDisplayOrder;
        public int OscillationMethodCount => oscillationMethods.Count;
        public int AnalysisMethodCount => analysisMethods.Count;
        /// <summary>
        /// Compares counts rather than members; the sets can only hold methods taken from the
        /// display order list.
        /// </summary>
        public bool ShowsAllMethods => oscillationMethods.Count == SimulationMethodPresentation.MethodsInDisplayOrder.Count
            && analysisMethods.Count == SimulationMethodPresentation.MethodsInDisplayOrder.Count;

        public SimulationDisplaySettings(
            IEnumerable<SimulationMethod> oscillationMethods,
            IEnumerable<SimulationMethod> analysisMethods)
        {
            this.oscillationMethods = NormalizeMethods(oscillationMethods, "oscillationMethods", "oscillation display");
            this.analysisMethods = NormalizeMethods(analysisMethods, "analysisMethods", "analysis display");
            // The ordered lists are built after validation and follow the display order list, not
            // the order the caller supplied.
            oscillationMethodsInDisplayOrder = CreateOrderedList(this.oscillationMethods);
            analysisMethodsInDisplayOrder = CreateOrderedList(this.analysisMethods);
        }

        public static SimulationDisplaySettings CreateDefault()
        {
            return new SimulationDisplaySettings(
                SimulationMethodPresentation.MethodsInDisplayOrder,
                SimulationMethodPresentation.MethodsInDisplayOrder);
        }

        public bool IsVisibleInOscillation(SimulationMethod method)
        {
            // Querying an unknown method throws instead of returning false.
            ValidateKnownMethod(method);
            return oscillationMethods.Contains(method);
        }

        public bool IsVisibleInAnalysis(SimulationMethod method)
        {
            ValidateKnownMethod(method);
            return analysisMethods.Contains(method);
        }

        private static HashSet<SimulationMethod> NormalizeMethods(
            IEnumerable<SimulationMethod> methods,
            string parameterName,
            string displayArea)
        {
            if (methods == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            HashSet<SimulationMethod> result = new HashSet<SimulationMethod>();
            foreach (SimulationMethod method in methods)
            {
                // An unknown method throws ArgumentOutOfRangeException before the emptiness check
                // is reached.
                ValidateKnownMethod(method);
                result.Add(method);
            }

            // Only an input that yields no methods at all reaches this check.
            if (result.Count == 0)
            {
                throw new ArgumentException("Select at least one method for the " + displayArea + ".", parameterName);
            }

            return result;
        }

        private static IReadOnlyList<SimulationMethod> CreateOrderedList(HashSet<SimulationMethod> methods)
        {
            List<SimulationMethod> orderedMethods = new List<SimulationMethod>();
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                if (methods.Contains(method))
                {
                    orderedMethods.Add(method);
                }
            }

            return orderedMethods.AsReadOnly();
        }

        private static void ValidateKnownMethod(SimulationMethod method)
        {
            // A linear scan over the known list, so any value not in that list is rejected,
            // whatever its type allows.
            foreach (SimulationMethod known in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                if (known == method)
                {
                    return;
                }
            }

            throw new ArgumentOutOfRangeException("method", method, "Unknown simulation method.");
        }
    }
}
