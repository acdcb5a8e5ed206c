/*
 * Bundles the parameters, the spectrum and the m/z window into one serializable object sent to the
 * Thrash process.
 */
using System;
using TopDown.Deconvolution;

namespace TopDown.Thrash
{
    [Serializable]
    public class ThrashWrapperInput
    {
        public ThrashParameters Parameters { get; set; }
        public IMzSpectrum Spectrum { get; set; }
        public double StartMz { get; set; }
        public double EndMz { get; set; }
    }
}
