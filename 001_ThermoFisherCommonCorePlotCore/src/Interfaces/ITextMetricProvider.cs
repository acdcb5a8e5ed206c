namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Measures text: the size of text in a font, rotated by angle degrees; exactMeasure asks
    /// for the tight box around the glyphs.
    /// </summary>
    public interface ITextMetricProvider
    {
        PlotSize MeasureString(string text, PlotFont font, double angle, bool exactMeasure);
    }
}
