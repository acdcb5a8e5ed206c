using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The pixel box of a label being placed.
    /// </summary>
    internal class LabelPosition
    {
        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        /// <summary>
        /// Moves the box inside region, keeping its size; false when it is larger than the region.
        /// </summary>
        public bool PutLabelBoxInGraph(Rectangle region)
        {
            int width = Right - Left;
            int height = Bottom - Top;
            if (width > region.Width || height > region.Height)
            {
                return false;
            }

            if (Left < region.Left)
            {
                Left = region.Left;
                Right = Left + width;
            }
            else if (Right > region.Right)
            {
                Right = region.Right;
                Left = Right - width;
            }

            if (Top < region.Top)
            {
                Top = region.Top;
                Bottom = Top + height;
            }
            else if (Bottom > region.Bottom)
            {
                Bottom = region.Bottom;
                Top = Bottom - height;
            }

            return true;
        }
    }
}
