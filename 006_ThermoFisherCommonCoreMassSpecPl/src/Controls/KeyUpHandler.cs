using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// The keyboard zoom and pan of the plot controls: arrows left and right pan the x range by
    /// a tenth, Add and Subtract (or PageUp and PageDown) zoom x in and out, arrows up and down
    /// zoom the intensity in and out, Home resets the scaling. The control repaints after a key
    /// that changed the plot.
    /// </summary>
    internal static class KeyUpHandler
    {
        public static void HandleKeyUp(Control control, Keys keyData, GraphPlotBase plot)
        {
            if (plot == null)
            {
                return;
            }

            bool changed = true;
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                    plot.PanXRange(10, true);
                    break;
                case Keys.Right:
                    plot.PanXRange(10, false);
                    break;
                case Keys.Add:
                case Keys.Oemplus:
                case Keys.PageUp:
                    changed = plot.ExpandHorizontal();
                    break;
                case Keys.Subtract:
                case Keys.OemMinus:
                case Keys.PageDown:
                    changed = plot.ContractHorizontal();
                    break;
                case Keys.Up:
                    changed = plot.ExpandVertical();
                    break;
                case Keys.Down:
                    changed = plot.ContractVertical();
                    break;
                case Keys.Home:
                    plot.ResetScaling();
                    break;
                default:
                    changed = false;
                    break;
            }

            if (changed && control != null)
            {
                control.Invalidate();
            }
        }
    }
}
