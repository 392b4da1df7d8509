/*
 * Draws one integration method's oscillator as a wall, a spring and a mass on a horizontal track,
 * with scale labels and a hover tooltip. UpdateSample validates the display half range through
 * OscillatorDisplayScale, then stores position, time and range, and then refreshes the labels and
 * tooltip and requests a repaint. ApplyTheme replaces the theme and accent colour and also
 * requests a repaint. DrawMechanicalTrack is attached to generateVisualContent, so it runs on
 * those repaints: it maps positions to pixels through OscillatorDisplayScale and paints axis,
 * equilibrium marker, wall, spring and mass in that order. When the position falls outside the
 * visible range, it adds a clamp marker on top.
 */
using System;
using System.Globalization;
using HarmonicOscillator.Core.Simulation;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class SpringMassTrackView : VisualElement
    {
        /// <summary>
        /// The spring path is split into 18 equal spans, so 17 inner zigzag vertices lie between
        /// its two end points on the baseline.
        /// </summary>
        private const int SpringSegmentCount = 18;
        /// <summary>
        /// The mass is drawn as a 28-sided polygon that stands in for a circle.
        /// </summary>
        private const int MassSegmentCount = 28;

        /// <summary>
        /// The method name is used only as the tooltip prefix, and the constructor rejects null or
        /// whitespace values.
        /// </summary>
        private readonly string methodName;
        /// <summary>
        /// This field is not readonly because ApplyTheme replaces it; DrawMass reads it on each
        /// repaint for the mass fill and outline.
        /// </summary>
        private Color accentColor;
        private readonly Label minimumScaleLabel;
        private readonly Label zeroScaleLabel;
        private readonly Label maximumScaleLabel;

        public double CurrentPosition { get; private set; }
        public double CurrentTime { get; private set; }
        /// <summary>
        /// Half width of the visible range, in the same unit as the position; it starts at 1.0
        /// until the first UpdateSample.
        /// </summary>
        public double DisplayHalfRange { get; private set; }
        public SimulationUiTheme Theme { get; private set; }
        public double NormalizedPosition => OscillatorDisplayScale.NormalizePosition(
            CurrentPosition,
            DisplayHalfRange);
        /// <summary>
        /// Computed on each read from the current position and range; it drives both the tooltip
        /// suffix and the clamp marker.
        /// </summary>
        public bool IsPositionClamped => OscillatorDisplayScale.IsOutsideVisibleRange(
            CurrentPosition,
            DisplayHalfRange);

        /// <summary>
        /// After construction the theme is Dark, the half range is 1.0, and position and time are
        /// 0, so the labels read "-1 m", "0", "+1 m" before any sample arrives.
        /// </summary>
        public SpringMassTrackView(string methodName, Color accentColor)
        {
            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException("Method name must not be empty.", nameof(methodName));
            }

            this.methodName = methodName;
            this.accentColor = accentColor;

            Theme = SimulationUiTheme.Dark;
            DisplayHalfRange = 1.0;
            // Position picking lets the track receive pointer events so its tooltip can appear;
            // the scale labels use Ignore so they do not block the track.
            pickingMode = PickingMode.Position;
            AddToClassList("spring-mass-track");

            minimumScaleLabel = CreateScaleLabel("track-minimum-label");
            zeroScaleLabel = CreateScaleLabel("track-zero-label");
            maximumScaleLabel = CreateScaleLabel("track-maximum-label");

            Add(minimumScaleLabel);
            Add(zeroScaleLabel);
            Add(maximumScaleLabel);

            generateVisualContent += DrawMechanicalTrack;
            UpdateScaleLabels();
            UpdateTooltip();
        }

        /// <summary>
        /// ValidateTheme is called before any assignment; only the theme and accent are stored, and
        /// the next repaint uses the new accent in DrawMass.
        /// </summary>
        public void ApplyTheme(SimulationUiTheme theme, Color methodAccentColor)
        {
            SimulationUiThemePalette.ValidateTheme(theme);

            Theme = theme;
            accentColor = methodAccentColor;
            MarkDirtyRepaint();
        }

        /// <summary>
        /// The NormalizePosition result is discarded because the call is made only for its checks.
        /// The stored state must be replaced before the labels and tooltip are updated, because
        /// both read DisplayHalfRange, and the tooltip also reads IsPositionClamped.
        /// </summary>
        public void UpdateSample(
            SimulationSample sample,
            double displayHalfRange)
        {
            // This validates the display scale before replacing the track state.
            OscillatorDisplayScale.NormalizePosition(
                sample.State.Position,
                displayHalfRange);

            CurrentPosition = sample.State.Position;
            CurrentTime = sample.State.Time;
            DisplayHalfRange = displayHalfRange;

            UpdateScaleLabels();
            UpdateTooltip();
            MarkDirtyRepaint();
        }

        /// <summary>
        /// Each label gets a shared class plus its own class, so a stylesheet can place the
        /// minimum, zero and maximum labels separately.
        /// </summary>
        private static Label CreateScaleLabel(string className)
        {
            var label = new Label { pickingMode = PickingMode.Ignore };
            label.AddToClassList("track-scale-label");
            label.AddToClassList(className);
            return label;
        }

        private void UpdateScaleLabels()
        {
            // The invariant culture keeps a dot as the decimal separator. "0.##" drops trailing
            // zeros, so a half range of 2.5 gives "-2.5 m" and "+2.5 m", and 0.333 gives "-0.33
            // m".
            minimumScaleLabel.text = string.Format(
                CultureInfo.InvariantCulture,
                "-{0:0.##} m",
                DisplayHalfRange);
            zeroScaleLabel.text = "0";
            maximumScaleLabel.text = string.Format(
                CultureInfo.InvariantCulture,
                "+{0:0.##} m",
                DisplayHalfRange);
        }

        private void UpdateTooltip()
        {
            // As an example, t = 1.234, x = -0.5 and a half range of 1 give "<method>: t=1.23 s,
            // x=-0.500 m, visible range +/-1 m". A positive x gets an explicit plus sign, and zero
            // shows as 0.000 with no sign.
            tooltip = string.Format(
                CultureInfo.InvariantCulture,
                "{0}: t={1:0.00} s, x={2:+0.000;-0.000;0.000} m, visible range +/-{3:0.##} m{4}",
                methodName,
                CurrentTime,
                CurrentPosition,
                DisplayHalfRange,
                IsPositionClamped
                    ? " (position clamped at display edge)"
                    : string.Empty);
        }

        private void DrawMechanicalTrack(MeshGenerationContext context)
        {
            Rect content = contentRect;
            // Below 120 by 48 pixels of content nothing is painted at all, which avoids drawing a
            // cramped or inverted track.
            if (content.width < 120f || content.height < 48f)
            {
                return;
            }

            const float radius = 13f;
            const float rightMargin = 12f;
            const float trackStartX = 54f;
            const float wallX = 18f;
            const float springStartX = 23f;

            // The track end leaves room for the mass radius plus a margin, so the mass still fits
            // at the far edge; for example, a width of 400 gives 400 - 13 - 12 = 375. At a height
            // of 100, the baseline sits at 43.
            float trackEndX = content.width - radius - rightMargin;
            float baselineY = content.height * 0.43f;
            // The mass centre and the equilibrium line both come from the same mapping onto [54,
            // trackEndX], which keeps the two consistent for any half range.
            float massCenterX = OscillatorDisplayScale.MapPositionToPixels(
                CurrentPosition,
                DisplayHalfRange,
                trackStartX,
                trackEndX);
            float equilibriumX = OscillatorDisplayScale.MapPositionToPixels(
                0.0,
                DisplayHalfRange,
                trackStartX,
                trackEndX);

            Painter2D painter = context.painter2D;

            DrawAxis(painter, trackStartX, trackEndX, baselineY);
            DrawEquilibriumMarker(painter, equilibriumX, baselineY);
            DrawWall(painter, wallX, baselineY);
            // The spring runs from just right of the wall to the left edge of the mass, so it
            // stretches and compresses as the mass moves.
            DrawSpring(painter, springStartX, massCenterX - radius, baselineY);
            DrawMass(painter, massCenterX, baselineY, radius);

            // The marker is painted last so it appears above the mass.
            if (IsPositionClamped)
            {
                DrawClampedMarker(
                    painter,
                    massCenterX,
                    baselineY,
                    radius);
            }
        }

        /// <summary>
        /// Draws a 1-pixel line along the baseline across the whole mapped track.
        /// </summary>
        private static void DrawAxis(
            Painter2D painter,
            float startX,
            float endX,
            float y)
        {
            painter.strokeColor = new Color32(76, 105, 136, 255);
            painter.lineWidth = 1f;
            painter.BeginPath();
            painter.MoveTo(new Vector2(startX, y));
            painter.LineTo(new Vector2(endX, y));
            painter.Stroke();
        }

        /// <summary>
        /// Draws four 7-pixel dashes spaced 13 pixels apart, starting 25 pixels above the baseline;
        /// they span from baseline - 25 to baseline + 21.
        /// </summary>
        private static void DrawEquilibriumMarker(
            Painter2D painter,
            float x,
            float baselineY)
        {
            painter.strokeColor = new Color32(117, 148, 178, 210);
            painter.lineWidth = 1f;

            for (int dash = 0; dash < 4; dash++)
            {
                float y = baselineY - 25f + dash * 13f;

                painter.BeginPath();
                painter.MoveTo(new Vector2(x, y));
                painter.LineTo(new Vector2(x, y + 7f));
                painter.Stroke();
            }
        }

        /// <summary>
        /// Draws a 3-pixel vertical wall, 50 pixels tall, and then hatch strokes at dy = -22, -13,
        /// -4, 5 and 14. That gives five short diagonals, each running from 7 pixels left of the
        /// wall and rising 6 pixels to meet it.
        /// </summary>
        private static void DrawWall(
            Painter2D painter,
            float x,
            float baselineY)
        {
            const float wallHalfHeight = 25f;
            const int hatchExtent = 22;
            const int hatchSpacing = 9;

            painter.strokeColor = new Color32(151, 170, 190, 255);
            painter.lineWidth = 3f;

            painter.BeginPath();
            painter.MoveTo(new Vector2(x, baselineY - wallHalfHeight));
            painter.LineTo(new Vector2(x, baselineY + wallHalfHeight));
            painter.Stroke();

            painter.lineWidth = 1f;

            // Angled hatching lines
            for (int dy = -hatchExtent; dy <= hatchExtent; dy += hatchSpacing)
            {
                painter.BeginPath();
                painter.MoveTo(new Vector2(x - 7f, baselineY + dy));
                painter.LineTo(new Vector2(x, baselineY + dy - 6f));
                painter.Stroke();
            }
        }

        /// <summary>
        /// The length is floored at 1 so the zigzag keeps moving rightward even when the mass sits
        /// left of the spring start; the final segment still ends at endX. As an example, a start
        /// of 23 and an end of 203 give vertices every 10 pixels. Odd vertices sit 8 pixels below
        /// the baseline and even vertices 8 above, since y grows downward.
        /// </summary>
        private static void DrawSpring(
            Painter2D painter,
            float startX,
            float endX,
            float baselineY)
        {
            painter.strokeColor = new Color32(185, 202, 220, 255);
            painter.lineWidth = 2f;

            painter.BeginPath();
            painter.MoveTo(new Vector2(startX, baselineY));

            float length = Math.Max(1f, endX - startX);
            for (int i = 1; i < SpringSegmentCount; i++)
            {
                float fraction = i / (float)SpringSegmentCount;
                float x = startX + length * fraction;
                float y = baselineY + (i % 2 == 0 ? -8f : 8f);
                painter.LineTo(new Vector2(x, y));
            }

            painter.LineTo(new Vector2(endX, baselineY));
            painter.Stroke();
        }

        /// <summary>
        /// The fill reuses the accent colour at alpha 0.86, and the outline uses the opaque accent.
        /// The vertices step by 2π/28 (about 12.9 degrees), and ClosePath joins the last one back
        /// to the first. Fill runs before Stroke so the outline sits on top.
        /// </summary>
        private void DrawMass(
            Painter2D painter,
            float centerX,
            float centerY,
            float radius)
        {
            Color massFill = accentColor;
            massFill.a = 0.86f;

            painter.fillColor = massFill;
            painter.strokeColor = accentColor;
            painter.lineWidth = 2f;

            // Main mass body
            painter.BeginPath();

            for (int i = 0; i < MassSegmentCount; i++)
            {
                float angle = 2f * Mathf.PI * i / MassSegmentCount;

                Vector2 point = new Vector2(
                    centerX + Mathf.Cos(angle) * radius,
                    centerY + Mathf.Sin(angle) * radius);

                if (i == 0)
                {
                    painter.MoveTo(point);
                }
                else
                {
                    painter.LineTo(point);
                }
            }

            painter.ClosePath();
            painter.Fill();
            painter.Stroke();
        }

        /// <summary>
        /// Draws a 3-pixel vertical tick, 6 pixels long, ending 1 pixel above the top of the mass
        /// at its centre x.
        /// </summary>
        private static void DrawClampedMarker(
            Painter2D painter,
            float centerX,
            float centerY,
            float radius)
        {
            painter.strokeColor = new Color32(255, 224, 91, 255);
            painter.lineWidth = 3f;
            painter.BeginPath();
            painter.MoveTo(new Vector2(centerX, centerY - radius - 7f));
            painter.LineTo(new Vector2(centerX, centerY - radius - 1f));
            painter.Stroke();
        }
    }
}
