using TopDown.Proteomics;

namespace TopDown
{
    /// <summary>
    /// A chemical proteoform with its masses and the biological proteoform it came from.
    /// </summary>
    public interface IResultChemicalProteoform : IChemicalProteoform, IDualMass
    {
        IBiologicalProteoform BiologicalProteoform { get; }
    }
}
