/*
 * Implements IGeneSubmitter by keeping genes and protein forms in memory lists and in a dictionary
 * keyed by gene description; the database methods do nothing. Genes must be inserted first, since
 * protein form insertion looks up the gene description by the id that InsertGeneOnSubmit returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Database;
using TopDown.Interfaces;

namespace TopDown.Mocks
{
    public class MockGeneSubmitter : IGeneSubmitter
    {
        #region Constructors

        public MockGeneSubmitter()
        {
            Genes = new List<string>();
            ProteinForms = new List<TopDown.Database.ProteinForm>();
            ProteinFormDictionary = new Dictionary<string, List<TopDown.Database.ProteinForm>>();
            _basicSequences = new HashSet<string>();
        }

        #endregion

        #region Public Properties

        public List<string> Genes { get; private set; }
        public List<TopDown.Database.ProteinForm> ProteinForms { get; private set; }

        public Dictionary<string, List<TopDown.Database.ProteinForm>> ProteinFormDictionary { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Sequences of basic protein forms already stored, shared across all genes so that a basic
        /// sequence is kept once overall.
        /// </summary>
        private HashSet<String> _basicSequences; 

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the description is stored; the id is its list position, so ids run 0, 1, 2, and two
        /// genes with equal descriptions later share one dictionary entry.
        /// </summary>
        public int InsertGeneOnSubmit(string accession, string description, string fullSequence)
        {
            Genes.Add(description);
            return Genes.Count - 1;
        }

        public void InsertProteinFormOnSubmit(int geneId, string geneDescription, TopDown.Database.ProteinForm proteinForm)
        {
            // Only basic forms are deduplicated; a repeated basic sequence returns before anything
            // is stored, while non-basic forms are always added.
            if (proteinForm.BasicSequence)
            {
                if (_basicSequences.Contains(proteinForm.Sequence))
                {
                    return;
                }
                _basicSequences.Add(proteinForm.Sequence);
            }
            // An id not returned by InsertGeneOnSubmit throws here.
            var description = Genes[geneId];
            if (!this.ProteinFormDictionary.ContainsKey(description))
            {
                this.ProteinFormDictionary.Add(description, new List<TopDown.Database.ProteinForm>());
            }
            this.ProteinFormDictionary[description].Add(proteinForm);
            this.ProteinForms.Add(proteinForm);
        }

        public void Submit()
        {
        }

        public void CreateDatabase(string description = null, string organism = null, string strain = null, string owner = null)
        {
        }

        public void UpdateDatabaseInformation()
        {
        }

        public void CountPtm(int resid)
        {
        }

        public void FinalizeDatabase()
        {
        } 

        #endregion
    }
}
