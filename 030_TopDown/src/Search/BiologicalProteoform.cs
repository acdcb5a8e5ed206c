/*
 * Records which isoform a chemical proteoform was matched to, the inclusive start and end
 * positions on that isoform, and the sequence features applied to it. Everything passed to the
 * constructor is fixed afterwards; only Description, the stored row Id and the endogenous-cleavage
 * flag can change.
 */
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Search
{
    public class BiologicalProteoform : IBiologicalProteoform
    {
        /// <summary>
        /// Arguments are stored as given, with no range or null checks; description defaults to
        /// null.
        /// </summary>
        public BiologicalProteoform(
            IProteinIsoformSummary proteinIsoform,
            IChemicalProteoform chemicalProteoform,
            ICollection<IProteinFeature> appliedSequenceFeatures,
            int startIndex,
            int endIndex,
            string description = null)
        {
            Isoform = proteinIsoform;
            ChemicalProteoform = chemicalProteoform;
            AppliedSequenceFeatures = appliedSequenceFeatures;
            StartIndex = startIndex;
            EndIndex = endIndex;
            Description = description;
        }

        public IProteinIsoformSummary Isoform { get; }

        public IChemicalProteoform ChemicalProteoform { get; }

        public int StartIndex { get; }

        public int EndIndex { get; }

        public string Description { get; set; }

        public ICollection<IProteinFeature> AppliedSequenceFeatures { get; }

        /// <summary>
        /// The stored row id (0 until stored)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Whether the proteoform is cut from its isoform at an annotated cleavage (stored with it).
        /// </summary>
        public bool IsEndogenousCleavage { get; set; }
    }
}
