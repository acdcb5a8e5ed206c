using TopDown.Annotator.Shared.Models;
using TopDown.Proteomics;
using TopDown.Search;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interface that represents candidate proteoform that also has a defined result.
    /// </summary>
    public interface IModifyableResultCandidateProteoform : ICandidateProteoform, IDualMass, IResultChemicalProteoform, IChemicalProteoform
    {
        /// <summary>
        /// Represents if a modification can be applied or not to this proteoform.
        /// </summary>
        /// <param name="modification">The modification to check and see if it can be applied.</param>
        bool CanApplyModification(IProteinFeature modification);
    }
}
