namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// One candidate position for an apex label; Priority orders competing candidates and X and Y
    /// are device coordinates.
    /// </summary>
    internal struct ApexLabelCandidate
    {
        /// <summary>
        ///   Gets or sets the priority.
        /// </summary>
        public double Priority { get; set; }

        /// <summary>
        ///   Gets or sets the position.
        /// </summary>
        public double Position { get; set; }

        /// <summary>
        ///   Gets or sets the base peak.
        /// </summary>
        public double BasePeak { get; set; }

        /// <summary>
        ///   Gets or sets the index of the peak.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        ///   Gets or sets the x-coordinate.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        ///   Gets or sets the y-coordinate.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        ///   Gets or sets the flags.
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether this instance is custom label.
        /// </summary>
        public bool CustomLabel { get; set; }
    }
}
