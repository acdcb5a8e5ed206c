// Stand-in for OxyPlot.WindowsForms.PlotView (the Windows Forms host of an OxyPlot model; not served here):
// written from its callers in this tree. It holds the model and brings it up to date; it draws no plot.
using System.ComponentModel;
using System.Windows.Forms;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control
    {
        private PlotModel _model;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlotModel Model
        {
            get => _model;
            set
            {
                if (ReferenceEquals(_model, value))
                    return;

                _model = value;
                InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Updates the model (its series data too when updateData is set) and asks for a repaint.
        /// </summary>
        public void InvalidatePlot(bool updateData)
        {
            ((IPlotModel)_model)?.Update(updateData);
            Invalidate();
        }
    }
}
