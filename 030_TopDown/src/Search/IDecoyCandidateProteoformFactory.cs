using System;

namespace TopDown.Search
{
    /// <summary>
    /// Makes a decoy of a candidate proteoform.
    /// </summary>
    public interface IDecoyCandidateProteoformFactory
    {
        ICandidateProteoform GenerateDecoy(ICandidateProteoform candidateProteoform, ICoreInformationProvider coreInformationProvider, Random random = null);
    }
}
