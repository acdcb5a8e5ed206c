using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A peak found on a trace (by a detector outside the plot): its apex, extent, ion type and
    /// name. The trace colours the points inside it by ion type and annotates it.
    /// </summary>
    public class BioPeak
    {
        public BioPeak()
        {
            Name = string.Empty;
        }

        /// <summary>x of the apex.</summary>
        public double Position { get; set; }

        /// <summary>y of the apex.</summary>
        public double Intensity { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        /// <summary>Index of the colour the peak is drawn in (0 to 15).</summary>
        public int IonType { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// An annotation at the apex with two lines: the name and the position, the position
        /// written with formatAmplified (a "{0:fN}" format). parts and sAmplified are scratch
        /// space the caller reuses; composite says per line whether it is the main text (false
        /// makes the line small text).
        /// </summary>
        public TextLabel CreateLabel(string[] parts, StringBuilder sAmplified, StringBuilder formatAmplified, bool[] composite, int decimals)
        {
            sAmplified.Length = 0;
            sAmplified.AppendFormat(formatAmplified.ToString(), Position);
            parts[0] = Name;
            parts[1] = sAmplified.ToString();
            TextLabel label = new TextLabel();
            PeakLabel peak = new PeakLabel
            {
                LineList = new[] { parts[0], parts[1] },
                Lines = 2,
                Position = Position,
                Intensity = Intensity,
                Priority = Intensity,
                XAnchor = TextLabel.XAnchor.CentreX,
                YAnchor = TextLabel.YAnchor.BottomY,
                TextAlign = TextLabel.TextAlign.AlignCentre
            };
            peak.EnsureCapacity();
            for (int i = 0; i < 2 && i < composite.Length; i++)
            {
                peak.SmallText[i] = !composite[i];
            }

            label.AddNewLabel(peak);
            return label;
        }
    }
}
