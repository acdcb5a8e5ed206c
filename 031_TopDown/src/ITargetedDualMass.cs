using TopDownProteomics.Biochemistry;

namespace TopDown
{
    /// <summary>
    /// A mass in both mass types that applies to one residue, as a fixed modification on it does.
    /// </summary>
    public interface ITargetedDualMass : IDualMass
    {
        IResidue Target { get; }
    }
}
