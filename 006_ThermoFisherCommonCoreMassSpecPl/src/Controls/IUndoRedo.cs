using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A plot control that keeps a history of its zoom states.
    /// </summary>
    public interface IUndoRedo
    {
        void Do();

        void UnDo();

        void ReDo();

        void ClearUnDoRedo();
    }
}
