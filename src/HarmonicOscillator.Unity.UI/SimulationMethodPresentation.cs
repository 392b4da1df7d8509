using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonicOscillator.Core.Simulation;
using UnityEngine;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// How each method is named, coloured and ordered in every view, and how its error figures
    /// are written.
    /// </summary>
    public static class SimulationMethodPresentation
    {
        /// <summary>
        /// The five methods in enum order; every view lists them in this order.
        /// </summary>
        public static IReadOnlyList<SimulationMethod> MethodsInDisplayOrder { get; } = new List<SimulationMethod>
        {
            SimulationMethod.Exact,
            SimulationMethod.ExplicitEuler,
            SimulationMethod.SymplecticEuler,
            SimulationMethod.VelocityVerlet,
            SimulationMethod.RungeKutta4,
        }.AsReadOnly();

        public static string GetDisplayName(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.Exact:
                    return "Exact";
                case SimulationMethod.ExplicitEuler:
                    return "Explicit Euler";
                case SimulationMethod.SymplecticEuler:
                    return "Symplectic Euler";
                case SimulationMethod.VelocityVerlet:
                    return "Velocity Verlet";
                case SimulationMethod.RungeKutta4:
                    return "Runge-Kutta 4";
                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }

        /// <summary>
        /// The dark theme's accent colours.
        /// </summary>
        public static Color GetAccentColor(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.Exact:
                    return new Color32(92, 200, 255, 255);
                case SimulationMethod.ExplicitEuler:
                    return new Color32(255, 107, 107, 255);
                case SimulationMethod.SymplecticEuler:
                    return new Color32(94, 220, 140, 255);
                case SimulationMethod.VelocityVerlet:
                    return new Color32(186, 148, 255, 255);
                case SimulationMethod.RungeKutta4:
                    return new Color32(255, 196, 77, 255);
                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }

        public static Color GetAccentColor(SimulationMethod method, SimulationUiTheme theme)
        {
            return SimulationUiThemePalette.GetMethodAccentColor(method, theme);
        }

        /// <summary>
        /// Metres in scientific notation, for example "1.234e-03 m".
        /// </summary>
        public static string FormatPositionError(double value)
        {
            return value.ToString("0.000e+00", CultureInfo.InvariantCulture) + " m";
        }

        /// <summary>
        /// Percent in scientific notation, for example "2.500e-01 %".
        /// </summary>
        public static string FormatAbsoluteEnergyErrorPercent(double value)
        {
            return value.ToString("0.000e+00", CultureInfo.InvariantCulture) + " %";
        }
    }
}
