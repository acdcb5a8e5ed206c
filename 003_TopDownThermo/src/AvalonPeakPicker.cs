using ThermoFisher.CommonCore.PeakDetect;
using TopDown.SpectralProcessing;
using TopDown.SpectralProcessing.PeakPicking;

namespace TopDown.Thermo
{
    /// <summary>
    /// Uses <see cref="AvalonIntegrator"/> integrator in PeakDetect.dll.
    /// </summary>
    public class AvalonPeakPicker
        : ThermoPeakPickerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AvalonPeakPicker"/> class.
        /// </summary>
        public AvalonPeakPicker()
            : base(new AvalonIntegrator())
        {
        }
    }
}
