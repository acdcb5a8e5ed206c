/*
 * Read-only ILayer holder for a label, a colour and X/Y arrays, stored as given without copying or
 * length checks.
 */
using System.Drawing;

namespace TopDown.Viewer.Shared.Controls
{
    using TopDown.Windows.Controls;

    public class VerticalBandLayer : ILayer
    {
        public VerticalBandLayer(string label, Color color, double[] x, double[] y)
        {
            this.Label = label;
            this.Color = color;
            this.X = x;
            this.Y = y;
        }

        public string Label { get; }

        public Color Color { get; }

        public double[] X { get; }

        public double[] Y { get; }
    }
}
