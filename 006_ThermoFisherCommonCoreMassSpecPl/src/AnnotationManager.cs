using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The annotations a control's user adds: each pick becomes a text label at the picked place
    /// with the text of the current AnnotationAttribute. They are kept here and put on the plot
    /// before each draw.
    /// </summary>
    public class AnnotationManager
    {
        private readonly List<TextLabel> _annotations = new List<TextLabel>();
        private AnnotationAttribute _attribute = new AnnotationAttribute();

        public GraphPlotBase GraphPlot { get; set; }

        /// <summary>Takes new settings; ClearAllAnnotations drops every annotation.</summary>
        public void AnnotationUpdate(AnnotationAttribute attribute)
        {
            if (attribute == null)
            {
                return;
            }

            _attribute = attribute;
            if (attribute.ClearAllAnnotations)
            {
                _annotations.Clear();
                if (GraphPlot != null)
                {
                    GraphPlot.ClearAnnotation();
                }
            }
        }

        /// <summary>
        /// Adds an annotation with the current text, anchored at the start of the picked x range
        /// and the top of the picked y range, on the trace.
        /// </summary>
        public void AnnotationHandler(DoubleRange valuesX, DoubleRange valuesY, int traceId)
        {
            if (valuesX == null || valuesY == null || string.IsNullOrEmpty(_attribute.Text))
            {
                return;
            }

            TextLabel label = new TextLabel
            {
                TextColor = _attribute.TextColor,
                LineColor = _attribute.LineColor,
                Boxed = _attribute.Boxed,
                Rotate = _attribute.Rotated,
                Trace = traceId
            };
            string[] lines = _attribute.Text.Split('\n');
            label.AddNewLabel(new PeakLabel
            {
                LineList = lines,
                Lines = lines.Length,
                Position = Math.Min(valuesX.Low, valuesX.High),
                Intensity = Math.Max(valuesY.Low, valuesY.High),
                Priority = 1,
                Trace = traceId,
                XAnchor = TextLabel.XAnchor.LeftX,
                YAnchor = TextLabel.YAnchor.BottomY,
                TextAlign = TextLabel.TextAlign.AlignLeft
            });
            _annotations.Add(label);
            AnnotationSet();
        }

        /// <summary>Puts the kept annotations on the plot in place of those it has.</summary>
        public void AnnotationSet()
        {
            if (GraphPlot == null)
            {
                return;
            }

            GraphPlot.ClearAnnotation();
            foreach (TextLabel label in _annotations)
            {
                GraphPlot.AddAnnotation(label);
            }
        }
    }
}
