/*
 * Extension that copies a spectrum's m/z positions and intensities into new lists inside a
 * Spectrum, the type that both ReSpect paths pass on.
 */
using System.Linq;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using TopDown.Deconvolution;

namespace TopDown.Thermo.ProteinDeconvolution
{
    public static class ProteinDeconvolutionUtility
    {
        public static Spectrum ToSpectrum(this IMzSpectrum spectrum)
        {
            return new Spectrum()
            {
                Position = spectrum.GetMz().ToList(),
                Intensity = spectrum.GetIntensity().ToList()
            };
        }
    }
}
