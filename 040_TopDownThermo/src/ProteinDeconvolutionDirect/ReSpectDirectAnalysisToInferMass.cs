/*
 * Infers monoisotopic masses from a profile spectrum by calling the ReSpect deconvolution library
 * in-process rather than through a child process. InferMass checks the input and builds a
 * MethodReSpect whose input range is the spectrum's bounds. It passes spectrum and method to a
 * ProteinDeconvolutionAccess and converts each returned group into an InferredMass. Only groups
 * with a charge-state m/z inside the requested window are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TopDown.Deconvolution;
using TopDown.Interfaces;
using IMzSpectrum = TopDown.Deconvolution.IMzSpectrum;
using TopDown.Thermo.ProteinDeconvolution;

namespace TopDown.Thermo.ProteinDeconvolutionDirect
{
    public partial class ReSpectDirectAnalysisToInferMass : IAnalysisToInferMass
    {
        public ReSpectDirectAnalysisToInferMass(ReSpectDirectParameters parameters)
        {
            this.Parameters = parameters;
        }

        public MassType MassType => MassType.Monoisotopic;

        public PeakDataType PeakDataType => PeakDataType.Profile;

        public ReSpectDirectParameters Parameters { get; private set; }

        public string Filename { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Unlike the child-process variant, the default window is exactly the spectrum's own first
        /// to last m/z.
        /// </summary>
        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum)
        {
            if (spectrum == null || spectrum.Length == 0) throw new ArgumentException("Invalid spectrum", "spectrum");
            return InferMass(spectrum, spectrum.FirstMz, spectrum.LastMz);
        }

        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz)
        {
            if (!(spectrum is IProfileSpectrum)) throw new InvalidDataException("ReSpect only works on profile data.");
            // Checked before any work, so a 64-bit host fails immediately.
            if (Environment.Is64BitProcess) throw new InvalidOperationException("ReSpect can only be called from 32 bit processes.");

            // startMz and endMz do not reach the method; they only filter results below.
            var method = this.Parameters.GetMethodReSpect(spectrum.FirstMz, spectrum.LastMz);
            var spec = spectrum.ToSpectrum();


            if (method.OutputMassHigh < 3000f)
            {
                throw new ArgumentOutOfRangeException("OutputMassHigh", method.OutputMassHigh, "Output Mass High must be greater than 3000");
            }

            // A new access object is created per call, so no deconvolution state carries over
            // between spectra.
            var access = new ThermoFisher.ProteinDeconvolution.Access.ProteinDeconvolutionAccess<ThermoFisher.ProteinDeconvolution.DataStructure.MethodReSpect, ThermoFisher.ProteinDeconvolution.DataStructure.CollectionGroupResultData<ThermoFisher.ProteinDeconvolution.DataStructure.ItemResultDataReSpect>>();
            access.SetInputSpectrum(spec);
            access.SetParameters(method);
            access.Deconvolve();
            var results = access.GetDeconvolutionResults();

            var r = new List<InferredMass>();
            // A null result yields an empty list rather than an exception.
            if(results != null)
            {
                foreach(var result in results)
                {
                    var inferredMass = new InferredMass
                    {
                        Mass = result.MonoisotopicMass,
                        Intensity = result.SumIntensity,
                        Score = result.Score,
                        SumIntensity = result.SumIntensity
                    };
                    bool processIt = false;
                    foreach (var chargeResult in result.ItemResultDataList)
                    {
                        inferredMass.ChargeStates.Add(new ChargeState
                        {
                            Charge = chargeResult.Charge,
                            Intensity = chargeResult.Intensity,
                            Mz = chargeResult.Mz
                        });
                        // Inclusive window test; a single charge state inside keeps the mass with
                        // all its charge states.
                        if(chargeResult.Mz >= startMz && chargeResult.Mz <= endMz)
                        {
                            processIt = true;
                        }
                    }
                    if (processIt) r.Add(inferredMass);
                }
            }

            return r;
        }
    }
}
