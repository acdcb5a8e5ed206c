/*
 * Declares an analysis that infers neutral masses from a spectrum for one mass type and one peak
 * data type. It can run over the whole spectrum, over an m/z range, or over an m/z range plus a
 * window range, and it supports cancellation and progress reporting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.MassSpectrometry;
using TopDownProteomics.Chemistry;

namespace TopDown.SpectralProcessing
{
    public interface IAnalysisToInferMass
    {
        MassType MassType { get; }

        PeakDataType PeakDataType { get; }

        /// <summary>
        /// Progress defaults to null and the token defaults to none, so callers may pass the
        /// spectrum alone.
        /// </summary>
        ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, CancellationToken cancellationToken = default, IProgress<double> progress = null);
        ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, CancellationToken cancellationToken = default, IProgress<double> progress = null);
        ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
