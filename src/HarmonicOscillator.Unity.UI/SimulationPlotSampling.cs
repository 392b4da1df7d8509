using System;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Chooses which samples a series draws. The stride comes from the full sample count, so the
    /// chosen source indices stay put as playback advances; the current sample is always the last
    /// point drawn.
    /// </summary>
    public static class SimulationPlotSampling
    {
        /// <summary>
        /// Points a series may draw per pixel of plot width when it is the only one shown.
        /// </summary>
        private const int PointsPerPixel = 2;

        /// <summary>
        /// Every stride-th sample is drawn; the point budget, two per pixel, is shared by the
        /// visible series.
        /// </summary>
        public static int CalculateStableSourceStride(int sampleCount, float plotWidth, int visibleSeriesCount)
        {
            int pointBudget = Math.Max(
                2,
                (int)(Math.Max(0f, plotWidth) * PointsPerPixel) / Math.Max(1, visibleSeriesCount));

            return Math.Max(1, (sampleCount + pointBudget - 1) / pointBudget);
        }

        /// <summary>
        /// The samples 0, stride, 2 stride ... up to the last visible one, plus that last one when
        /// it falls between.
        /// </summary>
        public static int CalculateStableRenderedPointCount(int visibleSampleCount, int stride)
        {
            if (visibleSampleCount <= 0)
            {
                return 0;
            }

            int lastIndex = visibleSampleCount - 1;
            return lastIndex / stride + 1 + (lastIndex % stride == 0 ? 0 : 1);
        }

        public static int GetStableSourceIndex(int plotIndex, int visibleSampleCount, int stride)
        {
            return Math.Min(plotIndex * stride, visibleSampleCount - 1);
        }
    }
}
