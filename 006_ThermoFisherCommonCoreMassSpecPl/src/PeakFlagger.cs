/*
 * Builds four pens for drawing sticks, one each for regular, flagged, reference and exception
 * peaks, and hands them out through IPeakFlagger. The pens are created in the constructor and
 * freed together by Dispose, so the owner must dispose the flagger once drawing is finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The pens of a stick trace made from its four colours: regular peaks, flagged peaks,
    /// reference peaks and exception peaks.
    /// </summary>
    internal class PeakFlagger : IPeakFlagger, IDisposable
    {
        public PeakFlagger(Color regular, Color flagged, Color reference, Color exception, float width, DashStyle dashStyle)
        {
            // All four pens share the width and dash style, so the peak kinds differ only in
            // colour.
            RegularPen = new Pen(regular, width) { DashStyle = dashStyle };
            FlaggedPen = new Pen(flagged, width) { DashStyle = dashStyle };
            ReferencePen = new Pen(reference, width) { DashStyle = dashStyle };
            ExceptionPen = new Pen(exception, width) { DashStyle = dashStyle };
        }

        public Pen RegularPen { get; private set; }

        public Pen FlaggedPen { get; private set; }

        public Pen ReferencePen { get; private set; }

        public Pen ExceptionPen { get; private set; }

        /// <summary>
        /// Frees all four GDI+ pens at once; none of the pen properties may be used after this.
        /// </summary>
        public void Dispose()
        {
            RegularPen.Dispose();
            FlaggedPen.Dispose();
            ReferencePen.Dispose();
            ExceptionPen.Dispose();
        }
    }
}
