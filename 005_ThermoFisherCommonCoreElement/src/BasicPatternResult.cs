using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A simulated isotope pattern as mass-sorted points; Success is false when the formula could
    /// not be read or gave no peaks.
    /// </summary>
    [Serializable]
    public class BasicPatternResult
    {
        public bool Success { get; set; }

        public PatternPoint[] Pattern { get; set; }
    }
}
