using System.Linq;
using ThermoFisher.CommonCore.PeakDetect;
using TopDown.SpectralProcessing;
using TopDown.SpectralProcessing.PeakPicking;

namespace TopDown.Thermo
{
    /// <summary>
    /// Peak picker using the <see cref="ICIS"/> integrator from PeakDetect.dll.
    /// </summary>
    public class IcisPeakPicker
        : ThermoPeakPickerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IcisPeakPicker"/> class.
        /// </summary>
        public IcisPeakPicker()
            : base(new ICIS())
        {
        }
    }
}
