using ThermoFisher.CommonCore.PeakDetect;
using ThermoFisher.CommonCore.RawFileReader;
using TopDown.SpectralProcessing;
using TopDown.SpectralProcessing.PeakPicking;

namespace TopDown.Thermo
{
    /// <summary>
    /// Uses <see cref="Genesis"/> integrator in PeakDetect.dll.
    /// </summary>
    public class GenesisPeakPicker
        : ThermoPeakPickerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenesisPeakPicker"/> class.
        /// </summary>
        public GenesisPeakPicker() 
            : base(new Genesis())
        {
        }
    }
}
