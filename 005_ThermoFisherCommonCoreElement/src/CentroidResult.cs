namespace ThermoFisher.CommonCore.Element
{
    using System;

    /// <summary>
    /// Describes the result of a centroiding operation
    /// </summary>
    [Serializable]
    public struct CentroidResult
    {
        /// <summary>
        /// Gets or sets the mass in the normal units
        /// </summary>
        public double Mass {get; set;}

        /// <summary>
        /// Gets or sets the intensity that was measured
        /// </summary>
        public double Intensity {get; set;}

        /// <summary>
        /// Gets or sets the resolution that was measured
        /// </summary>
        public float Resolution {get; set;}

        /// <summary>
        /// Gets or sets the flags pertaining to this measurement
        /// </summary>
        public byte Flags {get; set;}

        /// <summary>
        /// Returns whether this object equals another object
        /// </summary>
        /// <param name="obj">other object</param>
        /// <returns>true if they are equal</returns>
        public override bool Equals(object obj)
        {
            // All four fields must match exactly, with no tolerance on the floating-point values.
            return Flags == ((CentroidResult)obj).Flags &&
                   Intensity == ((CentroidResult)obj).Intensity &&
                   Mass == ((CentroidResult)obj).Mass &&
                   Resolution == ((CentroidResult)obj).Resolution;
        }

        /// <summary>
        /// Constant added to an instance variable of an object if it is a fragmented peak.
        /// </summary>
        public const int FragmentedMask = 0x01;

        /// <summary>
        ///  Constant added to an instance variable of an object if it is a merged peak.
        /// </summary>
        public const int MergedMask = 0x02;

        /// <summary>
        /// Returns the hash code of the centroided result
        /// </summary>
        /// <returns>the hash code</returns>
        public override int GetHashCode()
        {
            // Uses only Mass and Intensity, truncated, so equal results always hash alike. Mass
            // 100.5 and Intensity 20 give 120500.
            return (int)((Mass + Intensity) * 1000);
        }

        /// <summary>
        /// Returns true if the two objects are equal
        /// </summary>
        /// <param name="left">left result</param>
        /// <param name="right">right result</param>
        /// <returns>true if two structures are equal</returns>
        public static bool operator ==(CentroidResult left, CentroidResult right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Returns true if the two objects differ
        /// </summary>
        /// <param name="left">left result</param>
        /// <param name="right">right result</param>
        /// <returns>true if two structures are different</returns>
        public static bool operator !=(CentroidResult left, CentroidResult right)
        {
            return left.Equals(right) == false;
        }
    }
}
