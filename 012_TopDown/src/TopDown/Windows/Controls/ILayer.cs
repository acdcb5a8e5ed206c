/*
 * Describes a labelled, coloured data series as X and Y arrays.
 */
using System.Drawing;

namespace TopDown.Windows.Controls
{
    public interface ILayer
    {
        string Label { get; }

        Color Color { get; }

        double[] X { get; }

        double[] Y { get; }
    }
}
