namespace TopDown.Interfaces
{
    /// <summary>
    /// Model for measuring the likelihood of precursor mass(es) and comparing them with observed masses.
    /// </summary>
    public interface IPrecursorGenerativeModel
    {
        /// <summary>
        /// Larger results mean a less likely observed mass.
        /// </summary>
        double GetNegLog10LikelihoodAtMass(double observedMass);
    }
}
