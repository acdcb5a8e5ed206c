/*
 * Stores a label, colour and X/Y data series passed once to the constructor as an ILayer; private
 * setters stop outside code from reassigning them afterwards.
 */
using System.Drawing;

namespace TopDown.Windows.Controls
{
    public class TheoreticalDistributionLayer : ILayer
    {
        public TheoreticalDistributionLayer(string label, Color color, double[] x, double[] y)
        {
            Label = label;
            Color = color;
            X = x;
            Y = y;
        }

        public string Label { get; private set; }

        public Color Color { get; private set; }

        public double[] X { get; private set; }

        public double[] Y { get; private set; }
    }
}
