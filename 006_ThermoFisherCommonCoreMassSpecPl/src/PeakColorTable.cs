using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The pens of a trace coloured by its detected peaks: a point inside a peak takes the
    /// colour of the peak's ion type, any other point the regular pen.
    /// </summary>
    internal class PeakColorTable : IDisposable
    {
        private readonly BioPeak[] _peaks;
        private readonly Pen[] _pens;
        private readonly Pen _regularPen;

        /// <summary>
        /// colors are the colours by ion type; colorCount limits how many of them are used
        /// (peaks of a higher type take the regular pen).
        /// </summary>
        public PeakColorTable(Color[] colors, BioPeak[] peaks, int colorCount, Pen regularPen)
        {
            _regularPen = regularPen;
            _peaks = peaks == null ? new BioPeak[0] : (BioPeak[])peaks.Clone();
            Array.Sort(_peaks, delegate(BioPeak a, BioPeak b) { return a.Start.CompareTo(b.Start); });
            int count = Math.Min(colorCount, colors == null ? 0 : colors.Length);
            _pens = new Pen[Math.Max(0, count)];
            for (int i = 0; i < _pens.Length; i++)
            {
                _pens[i] = new Pen(colors[i], regularPen == null ? 1 : regularPen.Width);
            }
        }

        /// <summary>Whether there are peaks to colour by.</summary>
        public bool IsInitialized
        {
            get { return _peaks.Length > 0; }
        }

        public Pen GetPen(double x)
        {
            foreach (BioPeak peak in _peaks)
            {
                if (peak.Start > x)
                {
                    break;
                }

                if (x <= peak.End && peak.IonType >= 0 && peak.IonType < _pens.Length)
                {
                    return _pens[peak.IonType];
                }
            }

            return _regularPen;
        }

        public void Dispose()
        {
            foreach (Pen pen in _pens)
            {
                pen.Dispose();
            }
        }
    }
}
