/*
 * Immutable proteoform record holding a ProForma string, precomputed monoisotopic and average
 * masses, and a modifications flag, all stored as given and not checked against the string.
 */
namespace TopDown.Proteomics
{
    public class ProformaChemicalProteoform : IProformaChemicalProteoform
    {
        public ProformaChemicalProteoform(string proforma, double monoisotopicMass, double averageMass,
            bool hasModifications)
        {
            Proforma = proforma;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            HasModifications = hasModifications;
        }

        public string Proforma { get; }
        public double MonoisotopicMass { get; }
        public double AverageMass { get; }
        public bool HasModifications { get; }
    }
}
