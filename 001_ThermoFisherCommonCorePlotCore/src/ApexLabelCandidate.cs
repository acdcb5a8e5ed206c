namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A point that may get an apex label: its data position, its priority (the intensity) and
    /// the device pixel (X, Y) of the apex.
    /// </summary>
    public struct ApexLabelCandidate
    {
        public double Priority { get; set; }

        public double Position { get; set; }

        /// <summary>
        /// The index of the point in the trace data (-1 when not from the data).
        /// </summary>
        public int Index { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// Set when the label of this point comes from the peak label builder.
        /// </summary>
        public bool CustomLabel { get; set; }
    }
}
