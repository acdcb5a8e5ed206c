using System.Collections.Generic;
using TopDown;
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    /// <summary>
    /// The modification list starts null until the first one is added or it is set.
    /// </summary>
    public class ChemicalProteoform : IChemicalProteoform
    {
        private readonly List<TopDown.Search.BiologicalProteoform> _biologicalProteoforms = new List<TopDown.Search.BiologicalProteoform>();

        public ChemicalProteoform()
        {
        }

        public ChemicalProteoform(string sequence)
        {
            Sequence = sequence;
        }

        /// <summary>
        /// The stored row id (0 until stored)
        /// </summary>
        public int Id { get; set; }

        public string Sequence { get; set; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }

        public string HashCode { get; set; }

        public double PriorWeight { get; set; }

        public IModificationIdentifier? NTerminalModification { get; set; }
        public IModificationIdentifier? CTerminalModification { get; set; }

        public ICollection<IIndexedModificationIdentifier> Modifications { get; set; }

        /// <summary>
        /// The isoform placements stored with this proteoform.
        /// </summary>
        public IEnumerable<TopDown.Search.BiologicalProteoform> GetBiologicalProteoforms() => _biologicalProteoforms;

        /// <summary>
        /// A storable copy of a search result's proteoform: its sequence, terminal and residue
        /// modifications and masses, and its isoform placement when it has one.
        /// </summary>
        public static ChemicalProteoform FromResult(IResultChemicalProteoform result)
        {
            var proteoform = new ChemicalProteoform(result.Sequence)
            {
                NTerminalModification = result.NTerminalModification,
                CTerminalModification = result.CTerminalModification,
                Modifications = result.Modifications,
                MonoisotopicMass = result.GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic),
                AverageMass = result.GetMass(TopDownProteomics.Chemistry.MassType.Average)
            };
            if (result.BiologicalProteoform is TopDown.Search.BiologicalProteoform biologicalProteoform)
                proteoform._biologicalProteoforms.Add(biologicalProteoform);
            return proteoform;
        }

        /// <summary>
        /// Index is stored as given without bounds checks against the sequence; duplicates are
        /// kept.
        /// </summary>
        /// <summary>
        /// Places this proteoform on a stored isoform (a placement read back by its id).
        /// </summary>
        public void AddIsoform(IProteinIsoformSummary isoform, ICollection<IProteinFeature> appliedSequenceFeatures, int startIndex, int endIndex, int id)
        {
            _biologicalProteoforms.Add(new TopDown.Search.BiologicalProteoform(isoform, this, appliedSequenceFeatures, startIndex, endIndex) { Id = id });
        }

                public void AddModification(int index, IModificationIdentifier modificationIdentifier)
        {
            Modifications ??= [];
            Modifications.Add(new IndexedModificationIdentifier(modificationIdentifier, index));
        }
    }
}
