// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Colours and text settings for one part of a control. Empty colours mean "not set".
    /// </summary>
    public class Appearance
    {
        public Color BackColor { get; set; }

        public Color BackColor2 { get; set; }

        public GradientStyle BackGradientStyle { get; set; }

        public GradientAlignment BackGradientAlignment { get; set; }

        public Color BorderColor { get; set; }

        public Color ForeColor { get; set; }

        public TextTrimming TextTrimming { get; set; }

        public HAlign TextHAlign { get; set; }

        /// <summary>
        /// The horizontal alignment by name ("Left", "Center", "Right"); an unknown name gives
        /// Default.
        /// </summary>
        public string TextHAlignAsString
        {
            get
            {
                return this.TextHAlign.ToString();
            }

            set
            {
                HAlign align;
                this.TextHAlign = Enum.TryParse(value, true, out align) ? align : HAlign.Default;
            }
        }
    }
}
