/*
 * Holds two integer batching settings, defaulting to 5 isotopes per job and 10 jobs per task,
 * which callers can copy through Clone.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
    public class CompositionParallelSettings : ICloneable
    {
        public int IsotopesPerJob { get; set; }
        public int JobsPerTask { get; set; }

        public CompositionParallelSettings()
        {
            IsotopesPerJob = 5;
            JobsPerTask = 10;
        }
        public object Clone()
        {
            // A shallow memberwise copy is enough because both properties are ints, so the copy
            // shares no state with the original.
            return this.MemberwiseClone();
        }
    }
}
