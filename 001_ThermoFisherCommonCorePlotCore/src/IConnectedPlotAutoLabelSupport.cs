namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Collects the apex label candidates found while a connected line is drawn.
    /// </summary>
    public interface IConnectedPlotAutoLabelSupport
    {
        /// <summary>
        /// Offers the apex of the point at index (pixel x, y, size intensity) when count
        /// candidates are held; returns the number held afterwards.
        /// </summary>
        int AddCandidate(int count, int index, double position, int x, int y, double intensity);
    }
}
