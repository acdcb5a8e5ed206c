using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;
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
        /// A proteoform from a hit's sequence, modification hash and terminal modifications (set
        /// and id, both needed), with its masses from the information provider.
        /// </summary>
        public static ChemicalProteoform Create(ICoreInformationProvider provider, string sequence, string modificationHashCode, string nTerminalModificationSetId, int? nTerminalModificationId, string cTerminalModificationSetId, int? cTerminalModificationId)
        {
            var proteoform = new ChemicalProteoform(sequence)
            {
                HashCode = modificationHashCode,
                Modifications = TopDown.Tools.ProteomicsUtility.CreateModificationsFromHash(modificationHashCode).ToList(),
                NTerminalModification = string.IsNullOrEmpty(nTerminalModificationSetId) || nTerminalModificationId == null ? null : new ModificationIdentifier(nTerminalModificationSetId, nTerminalModificationId.Value),
                CTerminalModification = string.IsNullOrEmpty(cTerminalModificationSetId) || cTerminalModificationId == null ? null : new ModificationIdentifier(cTerminalModificationSetId, cTerminalModificationId.Value)
            };
            var mass = proteoform.GetProteoformMass(provider);
            proteoform.MonoisotopicMass = mass.GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic);
            proteoform.AverageMass = mass.GetMass(TopDownProteomics.Chemistry.MassType.Average);
            return proteoform;
        }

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
        public TopDown.Search.BiologicalProteoform AddIsoform(IProteinIsoformSummary isoform, ICollection<IProteinFeature> appliedSequenceFeatures, int startIndex, int endIndex, int id)
        {
            var biologicalProteoform = new TopDown.Search.BiologicalProteoform(isoform, this, appliedSequenceFeatures, startIndex, endIndex) { Id = id };
            _biologicalProteoforms.Add(biologicalProteoform);
            return biologicalProteoform;
        }

                public void AddModification(int index, IModificationIdentifier modificationIdentifier)
        {
            Modifications ??= [];
            Modifications.Add(new IndexedModificationIdentifier(modificationIdentifier, index));
        }
    }
}
