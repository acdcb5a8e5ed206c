using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Settings for annotations a plot control adds: the text and how it is drawn, or a request
    /// to clear every annotation.
    /// </summary>
    public class AnnotationAttribute
    {
        public AnnotationAttribute()
        {
            Text = string.Empty;
            TextColor = Color.Black;
            LineColor = Color.Black;
            Boxed = false;
        }

        public string Text { get; set; }

        public Color TextColor { get; set; }

        public Color LineColor { get; set; }

        public bool Boxed { get; set; }

        public bool Rotated { get; set; }

        public bool ClearAllAnnotations { get; set; }
    }
}
