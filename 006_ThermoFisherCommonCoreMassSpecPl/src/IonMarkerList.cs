using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The ion markers of the traces of a plot.
    /// </summary>
    public class IonMarkerList
    {
        private readonly List<IonMarker> _markers = new List<IonMarker>();

        public ReadOnlyCollection<IonMarker> AllIonMarkerList
        {
            get { return new ReadOnlyCollection<IonMarker>(_markers); }
        }

        public Font DrawFont { get; set; }

        public ClashBox ClashBox { get; set; }

        public Collision Collision { get; set; }

        /// <summary>
        /// Draws a small upward caret at the bottom of region under each marked position inside
        /// start..end, and takes its box in the clash box so that labels keep clear of it.
        /// </summary>
        public void DrawIonMarker(Graphics graphics, double start, double end, Rectangle region, double dataToPixel)
        {
            int size = DrawFont == null ? 4 : Math.Max(3, (int)(DrawFont.GetHeight(graphics) / 3));
            foreach (IonMarker marker in _markers)
            {
                foreach (double position in marker.Positions)
                {
                    if (position < start || position > end)
                    {
                        continue;
                    }

                    int x = (int)((position - start) * dataToPixel) + region.Left;
                    Point[] caret = { new Point(x - size, region.Bottom), new Point(x, region.Bottom - 2 * size), new Point(x + size, region.Bottom) };
                    graphics.FillPolygon(Brushes.Gray, caret);
                    if (ClashBox != null)
                    {
                        ClashBox.Add(x - size, x + size, region.Bottom - 2 * size, region.Bottom, null);
                    }
                }
            }
        }
    }
}
