/*
 * Declares the contract of a protein deconvolution engine: it takes parameters, one or more input
 * spectra, an optional retention-time range and a run ID, deconvolves them, and reports errors,
 * the deconvoluted spectrum and the typed result collection. A second group of members builds
 * extracted-ion chromatograms (XICs) for the deconvolved components from a raw-data object at an
 * m/z tolerance, optionally per charge state, and keys them by string. Most members answer with a
 * success flag.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.ProteinDeconvolution.DataStructure;

namespace ThermoFisher.ProteinDeconvolution.Interface
{
    /// <summary>
    /// Protein deconvolution engine: TInput is the method (parameter) class that selects the algorithm,
    /// TOutput the result collection of that algorithm.
    /// </summary>
    public interface IProteinDeconvolution<TInput, TOutput> where TOutput : class
    {
        bool SetParameters(TInput parametersIn);
        bool ResetParameters();
        bool SetInputSpectrum(Spectrum spectrumIn);
        bool ResetInputSpectra();
        bool SpecifyRTRange(double startRT, double stopRT);
        bool ResetRTRange();
        bool SpecifyRunIDString(string runIDStringIn);
        bool Deconvolve();
        /// <summary>
        /// Failure details come back through the two out parameters rather than as exceptions.
        /// </summary>
        bool GetError(out Int32 iErrorCodeOut, out string sErrorStringOut);
        Spectrum GetDeconvolutedSpectrum();
        TOutput GetDeconvolutionResults();
        bool ResetResults();
        bool SetRawDataObject(IRawData rawDataIn);
        bool SetXICMzTolerance(double mzToleranceIn);
        bool ResetXICGenerator();
        bool SetDoChargeStateTraces(bool doChargeStateTracesIn);
        bool GenerateXICs(bool doRestrictRTRange);
        Dictionary<string, ComponentXICData> GetXICTraceDictionary();
        /// <summary>
        /// Unlike GenerateXICs, this takes the raw data, result collection and tolerance as
        /// arguments instead of the values set beforehand.
        /// </summary>
        Dictionary<string, ComponentXICData> PrepareXICs(IRawData rawDataIn, TOutput resultCollectionIn, double mzToleranceIn);
        bool ApplyScoreThreshold(double scoreThreshold, bool doApplyThreshold);
    }
}
