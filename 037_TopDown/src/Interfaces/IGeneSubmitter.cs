/*
 * Declares a gene submitter's operations: creating and updating a database, counting by a residue
 * id, inserting genes and protein forms, submitting and finalizing; no call order is enforced.
 */
namespace TopDown.Interfaces
{
    public interface IGeneSubmitter
    {
        void CreateDatabase(string description = null, string organism = null, string strain = null, string owner = null);
        void UpdateDatabaseInformation();
        void CountPtm(int resid);
        int InsertGeneOnSubmit(string accession, string description, string fullSequence);
        void InsertProteinFormOnSubmit(int geneId, string geneDescription, Database.ProteinForm proteinForm);
        void Submit();
        void FinalizeDatabase();
    }
}
