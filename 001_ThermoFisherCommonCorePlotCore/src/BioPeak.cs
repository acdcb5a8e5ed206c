using System.Text;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A detected peak of a trace (from Start to End, apex at Position), drawn in the colour of its
    /// ion type and labelled with its name and position.
    /// </summary>
    public class BioPeak
    {
        public double Position { get; set; }

        public double Intensity { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        /// <summary>
        /// Index of the peak's colour (0 to 15).
        /// </summary>
        public int IonType { get; set; }

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// When set, the name is a formula and written as the label's first line.
        /// </summary>
        public bool UseFormulaFormat { get; set; }

        /// <summary>
        /// A label of the peak: the name (when format[0] is set and there is one) over the position
        /// written with positionFormat, in the colour of the ion type.
        /// </summary>
        public TextLabel CreateLabel(string[] titles, StringBuilder text, StringBuilder positionFormat, bool[] format, int decimals, PlotColor[] colors)
        {
            text.Length = 0;
            text.AppendFormat(positionFormat.ToString(), Position);
            titles[0] = Name;
            titles[1] = text.ToString();
            var lines = format.Length > 0 && format[0] && !string.IsNullOrEmpty(Name) ? new[] { titles[0], titles[1] } : new[] { string.IsNullOrEmpty(Name) ? titles[1] : Name + " " + titles[1] };
            var label = new TextLabel();
            label.AddNewLabel(new PeakLabel
            {
                Lines = lines,
                Position = Position,
                Intensity = Intensity,
                Priority = Intensity,
                Color = colors != null && IonType >= 0 && IonType < colors.Length ? colors[IonType] : (PlotColor?)null
            });
            return label;
        }
    }
}
