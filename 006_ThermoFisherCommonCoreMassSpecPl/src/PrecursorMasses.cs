using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The MS order of a scan and the precursor mass selected at each stage (index 0 is the
    /// MS2 precursor).
    /// </summary>
    public class PrecursorMasses
    {
        private readonly double[] _masses;

        public PrecursorMasses(int msOrder, double[] masses)
        {
            MSOrder = msOrder;
            _masses = masses ?? new double[0];
        }

        public int MSOrder { get; private set; }

        /// <summary>The precursor mass of the stage, or 0 when the scan has no such stage.</summary>
        public double PrecursorMass(int index)
        {
            return index >= 0 && index < _masses.Length ? _masses[index] : 0.0;
        }
    }
}
