/*
 * The slant of a typeface: upright, italic or oblique.
 */
namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    public enum PlotFontStyles
    {
        Normal,
        Italic,
        Oblique
    }
}
