/*
 * Serializable pair of method settings and spectrum, sent to the ReSpect child process.
 */
using System;
using ThermoFisher.ProteinDeconvolution.DataStructure;


namespace TopDown.Thermo.ProteinDeconvolution
{
    [Serializable]
    public class ReSpectWrapperInput
    {
        public MethodReSpect Method { get; set; }
        public Spectrum Spectrum { get; set; }
    }
}
