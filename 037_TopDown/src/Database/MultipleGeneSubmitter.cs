/*
 * Forwards every IGeneSubmitter call to each wrapped submitter in list order, so one loading pass
 * can feed several targets. The calls run one after another, so an exception from one submitter
 * ends the loop and later submitters miss that call. Gene ids are not tracked per submitter: the
 * value returned is the last submitter's, and that same id is later passed to every submitter.
 */
using System.Collections.Generic;
using TopDown.Interfaces;

namespace TopDown.Database
{
    /// <summary>
    /// IGeneSubmitter that forwards every call to each of the wrapped gene submitters.
    /// </summary>
    public class MultipleGeneSubmitter : IGeneSubmitter
    {
        public MultipleGeneSubmitter()
        {
            GeneSubmitters = new List<IGeneSubmitter>();
        }

        /// <summary>
        /// Public and settable; an empty list turns every call into a no-op.
        /// </summary>
        public List<IGeneSubmitter> GeneSubmitters { get; set; }

        public void CreateDatabase(string description = null, string organism = null, string strain = null, string owner = null)
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.CreateDatabase(description, organism, strain, owner);
            }   
        }

        public void UpdateDatabaseInformation()
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.UpdateDatabaseInformation();
            }  
        }

        public void CountPtm(int resid)
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.CountPtm(resid);
            }  
        }

        /// <summary>
        /// Returns the id from the last submitter in the list, or 0 when the list is empty; ids
        /// returned by earlier submitters are discarded.
        /// </summary>
        public int InsertGeneOnSubmit(string accession, string description, string fullSequence)
        {
            int newGeneId = 0;
            foreach (var subbie in GeneSubmitters)
            {
                newGeneId = subbie.InsertGeneOnSubmit(accession, description, fullSequence);
            }  
            return newGeneId;
        }

        public void InsertProteinFormOnSubmit(int geneId, string geneDescription, ProteinForm proteinForm)
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.InsertProteinFormOnSubmit(geneId, geneDescription, proteinForm);
            }  
        }

        public void Submit()
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.Submit();
            }  
        }

        public void FinalizeDatabase()
        {
            foreach (var subbie in GeneSubmitters)
            {
                subbie.FinalizeDatabase();
            }  
        }
    }
}
