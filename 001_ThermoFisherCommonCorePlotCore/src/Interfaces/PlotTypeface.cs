/*
 * Describes a font as a family name, style and weight; style and weight default to Normal when the
 * constructor omits them, and all three are read-only afterwards.
 */
namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Font family, style and weight.
    /// </summary>
    public class PlotTypeface
    {
        public PlotTypeface(string fontFamily, PlotFontStyles style = PlotFontStyles.Normal, PlotFontWeights weight = PlotFontWeights.Normal)
        {
            FontFamily = fontFamily;
            Style = style;
            Weight = weight;
        }

        public string FontFamily { get; }

        public PlotFontStyles Style { get; }

        public PlotFontWeights Weight { get; }
    }
}
