using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Text measuring and drawing helpers on an IPlotRender.
    /// </summary>
    internal static class EnhancedStringDisplay
    {
        /// <summary>
        /// The size of text in font on the surface, rounded to whole pixels.
        /// </summary>
        public static PlotSize MeasureStringExact(IPlotRender graphics, string text, PlotFont font)
        {
            return graphics.MeasureStringExact(text, font).Round();
        }
    }
}
