using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Read access to a trace's points in ascending x order, with the searches the plots use.
    /// </summary>
    public interface IXYData
    {
        int Length { get; }

        /// <summary>Points past Length that a trace may show beyond the data (none by default).</summary>
        int CountAdditionalPoints { get; set; }

        double X(int index);

        double Y(int index);

        /// <summary>Index of the first point at or after x, or Length when none.</summary>
        int FindPoint(double x);

        /// <summary>Index of the first point at or after start, or -1 when none.</summary>
        int FindFirstPeak(double start);

        /// <summary>Index of the first point inside start..end, or -1 when none.</summary>
        int FindFirstPointAfterStart(double start, double end);

        double GetMaximumY();

        double GetMinimumY();

        double GetMaximumYOverXRange(double start, double end);
    }
}
