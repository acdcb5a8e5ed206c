using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Names a plot control in the events it raises: its kind and its row and column on the form
    /// (-1 when not placed in a grid).
    /// </summary>
    public class ControlIdentification
    {
        public ControlIdentification()
            : this(string.Empty, -1, -1)
        {
        }

        public ControlIdentification(string name, int row, int column)
        {
            Name = name;
            Row = row;
            Column = column;
        }

        public string Name { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public override string ToString()
        {
            return Name + " (" + Row + ", " + Column + ")";
        }
    }
}
