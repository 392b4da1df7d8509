/*
 * Supplies theme-dependent colours for the UI: method accents, grid lines and the Pareto frontier,
 * each chosen for a Dark or Light theme. Every getter calls ValidateTheme first, so any other
 * theme value throws ArgumentOutOfRangeException before a colour is chosen. Dark accents come from
 * SimulationMethodPresentation.GetAccentColor, while the Light theme uses its own fixed table.
 */
using System;
using HarmonicOscillator.Core.Simulation;
using UnityEngine;

namespace HarmonicOscillator.Unity.UI
{
    public static class SimulationUiThemePalette
    {
        public static Color GetMethodAccentColor(
            SimulationMethod method,
            SimulationUiTheme theme)
        {
            ValidateTheme(theme);

            // In the Dark theme the one-argument presentation accent is returned unchanged, so
            // only Light accents are defined here.
            if (theme == SimulationUiTheme.Dark)
            {
                return SimulationMethodPresentation.GetAccentColor(method);
            }

            // Exact has a colour here even though the trade-off plot never draws it.
            switch (method)
            {
                case SimulationMethod.Exact:
                    return new Color32(0, 91, 150, 255);

                case SimulationMethod.ExplicitEuler:
                    return new Color32(190, 30, 45, 255);

                case SimulationMethod.SymplecticEuler:
                    return new Color32(0, 122, 62, 255);

                case SimulationMethod.RungeKutta4:
                    return new Color32(166, 103, 0, 255);

                case SimulationMethod.VelocityVerlet:
                    return new Color32(103, 58, 183, 255);

                // This throw applies only to the Light theme, since Dark returns before the
                // switch.
                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }

        /// <summary>
        /// When emphasized is true, a darker or brighter and more opaque line is returned; the
        /// trade-off plot passes true for the first grid line on each axis.
        /// </summary>
        public static Color GetGridLineColor(
            SimulationUiTheme theme,
            bool emphasized)
        {
            ValidateTheme(theme);

            if (theme == SimulationUiTheme.Light)
            {
                return emphasized
                    ? new Color32(89, 104, 120, 220)
                    : new Color32(174, 184, 195, 180);
            }

            return emphasized
                ? new Color32(102, 132, 163, 220)
                : new Color32(45, 72, 101, 150);
        }

        public static Color GetParetoFrontierColor(
            SimulationUiTheme theme)
        {
            ValidateTheme(theme);

            return theme == SimulationUiTheme.Light
                ? new Color32(0, 96, 128, 255)
                : new Color32(67, 214, 255, 255);
        }

        /// <summary>
        /// Accepts exactly Dark and Light, so any other value cast into the enum throws.
        /// </summary>
        public static void ValidateTheme(SimulationUiTheme theme)
        {
            if (theme != SimulationUiTheme.Dark &&
                theme != SimulationUiTheme.Light)
            {
                throw new ArgumentOutOfRangeException(nameof(theme));
            }
        }
    }
}
