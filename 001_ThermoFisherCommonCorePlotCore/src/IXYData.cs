using ThermoFisher.CommonCore.MassSpecPlot;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The points of a trace, in increasing X, with the searches and limits the traces use.
    /// </summary>
    public interface IXYData
    {
        /// <summary>
        /// The number of points.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Points appended since the last draw, so that a draw can start just before them.
        /// </summary>
        int CountAdditionalPoints { get; set; }

        double X(int index);

        double Y(int index);

        double GetMaximumY();

        double GetMinimumY();

        double GetMaximumYOverXRange(double start, double end);

        double GetMinimumYOverXRange(double start, double end);

        /// <summary>
        /// Low is the smallest and High the largest Y of all points.
        /// </summary>
        DoubleRange GetLimitsOfY();

        /// <summary>
        /// Low is the smallest and High the largest Y of the points with start &lt;= X &lt;= end.
        /// </summary>
        DoubleRange GetLimitsOverXRange(double start, double end);

        /// <summary>
        /// The first point with start &lt;= X &lt;= end, or -1.
        /// </summary>
        int FindFirstPointAfterStart(double start, double end);

        /// <summary>
        /// The last point with X &lt;= x (the first point when x is before all), or -1 when empty.
        /// </summary>
        int FindPoint(double x);

        /// <summary>
        /// The first point with X &gt;= x, or -1.
        /// </summary>
        int FindFirstPeak(double x);
    }
}
