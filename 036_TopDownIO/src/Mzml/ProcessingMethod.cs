using System.Collections.Generic;

namespace TopDown.IO.Mzml
{
    /// <summary>
    /// One processingMethod of a dataProcessing: the software that ran it and its parameters.
    /// </summary>
    public class ProcessingMethod
    {
        public ProcessingMethod(string softwareRef, ICollection<MzmlParameter> mzmlParameters)
        {
            SoftwareRef = softwareRef;
            MzmlParameters = mzmlParameters;
        }

        public string SoftwareRef { get; }

        public ICollection<MzmlParameter> MzmlParameters { get; }
    }
}
