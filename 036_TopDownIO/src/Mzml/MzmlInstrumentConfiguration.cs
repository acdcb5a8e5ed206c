using System.Collections.Generic;

namespace TopDown.IO.Mzml
{
    /// <summary>
    /// One instrumentConfiguration: its own cvParams and those of its source, analyzer and
    /// detector components. A null component list means the component is absent.
    /// </summary>
    public class MzmlInstrumentConfiguration
    {
        public MzmlInstrumentConfiguration(IList<MzmlCvParameter> baseParameters, IList<MzmlCvParameter> sourceParameters, IList<MzmlCvParameter> analyzerParameters, IList<MzmlCvParameter> detectorParameters)
        {
            BaseParameters = baseParameters;
            SourceParameters = sourceParameters;
            AnalyzerParameters = analyzerParameters;
            DetectorParameters = detectorParameters;
        }

        public IList<MzmlCvParameter> BaseParameters { get; }

        public IList<MzmlCvParameter> SourceParameters { get; }

        public IList<MzmlCvParameter> AnalyzerParameters { get; }

        public IList<MzmlCvParameter> DetectorParameters { get; }
    }
}
