using System;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Labels added to a trace at data positions; the trace converts them to pixels and gives
    /// them its fonts and avoidance objects before drawing them.
    /// </summary>
    public interface IAnnotations
    {
        /// <summary>
        /// Labels under this percentage of the trace base are not drawn (0: all are drawn).
        /// </summary>
        double PercentageThreshold { get; }

        /// <summary>
        /// The intensity under which labels are not drawn, worked out from PercentageThreshold.
        /// </summary>
        double Threshold { get; set; }

        PlotRectangle RectangleRegion { get; set; }

        PlotFont DrawFont { get; set; }

        /// <summary>
        /// When set, the labels avoid the boxes of other labels.
        /// </summary>
        bool TestClashBox { get; }

        ClashBox ClashBox { get; set; }

        /// <summary>
        /// When set, the labels avoid the drawn trace.
        /// </summary>
        bool TestCollision { get; }

        Collision Collision { get; set; }

        /// <summary>
        /// When set, labels may move sideways by up to MaxCharacterShift characters.
        /// </summary>
        bool PermitShift { get; }

        double MaxCharacterShift { get; set; }

        /// <summary>
        /// The sideways move allowed, in pixels.
        /// </summary>
        int MaxShift { get; set; }

        bool DrawAfterPeakLabels { get; }

        /// <summary>
        /// Called with each label drawn and the box it took.
        /// </summary>
        Action<ILabel, IBox> Drawn { get; set; }

        /// <summary>
        /// Works out the pixel positions of the labels from their data positions and intensities.
        /// </summary>
        void Convert(double intensityToPixel, double startIntensity, int bottom, double dataToPixel, double startRange, int left, Amplify amplifier);
    }
}
