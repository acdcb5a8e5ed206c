using System.Collections.Generic;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Infers neutral masses from a spectrum. MassType tells which mass the results are and
    /// PeakDataType which kind of spectrum the analysis is meant for.
    /// </summary>
    public interface IAnalysisToInferMass
    {
        MassType MassType { get; }

        PeakDataType PeakDataType { get; }

        ICollection<InferredMass> InferMass(IMzSpectrum spectrum);

        /// <summary>
        /// Keeps only masses seen at an m/z between startMz and endMz.
        /// </summary>
        ICollection<InferredMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz);
    }
}
