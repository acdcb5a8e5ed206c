/*
 * Declares a proteoform written as a ProForma string, with its monoisotopic and average masses and
 * a flag for whether it has modifications.
 */
namespace TopDown.Proteomics
{
    public interface IProformaChemicalProteoform
    {
        string Proforma { get; }
        double MonoisotopicMass { get; }
        double AverageMass { get; }
        public bool HasModifications { get; }
    }
}
