/*
 * Represents one protein database entry: an accession, gene name, description and optional taxon
 * id, plus collections of isoforms and cross-references. CreateIsoform and AddCrossReference build
 * each child with a back-reference to this entry and append it to the matching collection. Id is
 * settable, and ClearId resets it to 0. CreateDummyEntry builds a blank entry that carries only an
 * id.
 */
using System;
using System.Collections.Generic;

namespace TopDown.Proteomics
{
    public class ProteinEntry : IProteinEntry
    {
        /// <summary>
        /// Backing field for CrossReferences; the protected setter swaps a null for an empty list,
        /// so this field is not left null through that path.
        /// </summary>
        private ICollection<IProteinDatabaseCrossReference> _crossReferences;

        /// <summary>
        /// Both collections start empty and PriorWeight starts at 1.0; taxonId stays null when
        /// omitted.
        /// </summary>
        public ProteinEntry(string accessionNumber, string geneName, string description, int? taxonId = null)
        {
            AccessionNumber = accessionNumber;
            GeneName = geneName;
            Description = description;
            TaxonId = taxonId;
            _crossReferences = new List<IProteinDatabaseCrossReference>();
            Isoforms = new List<IProteinIsoform>();
            PriorWeight = 1.0;
        }

        /// <summary>
        /// Builds a placeholder entry with empty text fields and a taxon id of 0 rather than null,
        /// holding only the given id.
        /// </summary>
        public static ProteinEntry CreateDummyEntry(int id)
        {
            return new ProteinEntry("", "", "", 0) { Id = id };
        }

        /// <summary>
        /// Resets the id to 0, the same value a newly built entry starts with.
        /// </summary>
        public void ClearId()
        {
            Id = 0;
        }

        public int Id { get; set; }

        public string AccessionNumber { get; }

        public string GeneName { get; set; }

        public string UniProtId { get; set; }

        public string Description { get; }

        public int? TaxonId { get; }

        public double PriorWeight { get; set; }

        public ICollection<IProteinIsoform> Isoforms { get; set; }

        public ICollection<IProteinDatabaseCrossReference> CrossReferences
        {
            get
            {
                return _crossReferences;
            }
            // A null assignment becomes a new empty list, so AddCrossReference can always append.
            protected set
            {
                if (value == null)
                {
                    _crossReferences = new List<IProteinDatabaseCrossReference>();
                }
                else
                {
                    _crossReferences = value;
                }
            }
        }

        /// <summary>
        /// The new cross-reference points back at this entry, so it compares equal to any other
        /// cross-reference with this entry and the same identifier.
        /// </summary>
        public void AddCrossReference(string abbreviation, string identifier)
        {
            var xref = new ProteinDatabaseCrossReference(this, abbreviation, identifier);
            _crossReferences.Add(xref);
        }

        /// <summary>
        /// The isoform is added to Isoforms before it is returned, so the caller gets an object
        /// that is already attached to this entry.
        /// </summary>
        public IProteinIsoform CreateIsoform(string accession, string description, string sequence)
        {
            var isoform = new ProteinIsoform(accession, this, description, sequence);
            Isoforms.Add(isoform);

            return isoform;
        }

        /// <summary>
        /// Create a decoy protein entry (copy of a real entry except for removing isoforms).
        /// </summary>
        /// <returns> A decoy protein entry. </returns>
        public ProteinEntry CreateDecoyEntry()
        {
            // MemberwiseClone makes a shallow copy, so the clone starts out sharing the original's
            // cross-reference collection and the other reference-type members.
            var entry = (ProteinEntry)MemberwiseClone();
            // The clone gets its own isoform list, so changes to it do not touch the original's
            // isoforms.
            entry.Isoforms = new List<IProteinIsoform>();
            foreach (var isoform in this.Isoforms)
            {
                var isoformBase = (ProteinIsoform)isoform;
                throw new Exception("Should this be fixed?");
            }

            return entry;
        }
    }
}
