using System;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// The graph point event args..
    /// </summary>
    public class GraphPointEventArgs : EventArgs
    {
        #region Private Fields

        /// <summary>
        /// The _x value.
        /// </summary>
        private readonly double _x;

        /// <summary>
        /// The _y value.
        /// </summary>
        private readonly double _y;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphPointEventArgs" /> class.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        public GraphPointEventArgs(double x, double y)
        {
            // Coordinates are stored as given, with no range check, and cannot change after
            // construction. Their units are those of the graph that raised the event.
            this._x = x;
            this._y = y;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets X coordinate.
        /// </summary>
        public double X
        {
            get
            {
                return this._x;
            }
        }

        /// <summary>
        /// Gets Y coordinate.
        /// </summary>
        public double Y
        {
            get
            {
                return this._y;
            }
        }

        #endregion
    }
}
