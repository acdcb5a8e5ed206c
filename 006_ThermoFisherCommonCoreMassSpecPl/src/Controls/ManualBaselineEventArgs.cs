using System;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Event for Manual baseline correction.
    /// </summary>
    public class ManualBaselineEventArgs : EventArgs
    {
        #region Private Fields

        /// <summary>
        /// Hold the EndIntensity.
        /// </summary>
        private readonly double _endIntensity;

        /// <summary>
        /// Hold the endTime.
        /// </summary>
        private readonly double _endTime;

        /// <summary>
        /// Hold the startIntensity.
        /// </summary>
        private readonly double _startIntensity;

        /// <summary>
        /// Hold the startTime.
        /// </summary>
        private readonly double _startTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualBaselineEventArgs" /> class.
        /// Sets the time/intensity pairs. Switches the pairs so the start times are earlier in
        /// time than the second.
        /// </summary>
        /// <param name="startTime">
        /// Start Time (min).
        /// </param>
        /// <param name="startIntensity">
        /// Start Intensity.
        /// </param>
        /// <param name="endTime">
        /// End Time (min).
        /// </param>
        /// <param name="endIntensity">
        /// End Intensity.
        /// </param>
        public ManualBaselineEventArgs(
            double startTime,
            double startIntensity,
            double endTime,
            double endIntensity)
        {
            // The pairs are ordered by time so that StartTime <= EndTime, and each intensity stays
            // with its time. For example, (5.0, 100, 2.0, 40) gives start 2.0/40 and end 5.0/100.
            // Equal times keep the given order. A NaN time fails the test, so the pairs are
            // swapped.
            if (startTime <= endTime)
            {
                this._startTime = startTime;
                this._startIntensity = startIntensity;
                this._endTime = endTime;
                this._endIntensity = endIntensity;

                // done
                return;
            }

            // reverse order
            this._startTime = endTime;
            this._startIntensity = endIntensity;
            this._endTime = startTime;
            this._endIntensity = startIntensity;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets EndIntensity.
        /// </summary>
        public double EndIntensity
        {
            get
            {
                return this._endIntensity;
            }
        }

        /// <summary>
        /// Gets EndTime.
        /// </summary>
        public double EndTime
        {
            get
            {
                return this._endTime;
            }
        }

        /// <summary>
        /// Gets StartIntensity.
        /// </summary>
        public double StartIntensity
        {
            get
            {
                return this._startIntensity;
            }
        }

        /// <summary>
        /// Gets StartTime.
        /// </summary>
        public double StartTime
        {
            get
            {
                return this._startTime;
            }
        }

        #endregion
    }
}
