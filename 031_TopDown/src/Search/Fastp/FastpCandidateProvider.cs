/*
 * Turns each entry of a ProForma-annotated sequence file into candidate proteoforms for a search
 * against targets. GetCandidates parses the file and builds a chemical proteoform for each entry.
 * It then either passes that proteoform to the inherited sliding search, or keeps it only when its
 * mass falls in a tolerance window around some target precursor. GetCandidateProteoform wraps the
 * entry and its computed masses in the private CandidateProteoform, which acts as its own
 * proteoform, isoform and protein entry views. Once every entry has been read, the entry count is
 * reported through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.IO.Sequence;

namespace TopDown.Search.Fastp
{
    public class FastpCandidateProvider : SlidingCandidateProteoformProvider, ICandidateProteoformProvider
    {
        /// <summary>
        /// One object answers every interface view by returning itself, so BiologicalProteoform,
        /// Proteoform, Isoform, ChemicalProteoform and ProteinEntry all lead back to the same
        /// instance.
        /// </summary>
        private class CandidateProteoform : ICandidateProteoform, IDualMass, IResultChemicalProteoform, IChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary, IProteoformScoreCalculationCache
        {
            public CandidateProteoform(
                IResidue[] residues,
                string sequence,
                string fullSequence,
                IModificationIdentifier nTerminalModification,
                ICollection<IIndexedModificationIdentifier> modifications,
                double monoIsotopicMass,
                double averageMass,
                string entryAccession,
                string entryDescription,
                string isoformAccession,
                string isoformDescription,
                int geneId,
                int startIndex)
            {
                // The residue array converts implicitly to Memory<IResidue> over that same array.
                Residues = residues;
                Sequence = sequence;
                FullSequence = fullSequence;
                NTerminalModification = nTerminalModification;
                Modifications = modifications;
                MonoisotopicMass = monoIsotopicMass;
                AverageMass = averageMass;
                EntryAccession = entryAccession;
                EntryDescription = entryDescription;
                IsoformAccession = isoformAccession;
                IsoformDescription = isoformDescription;
                GeneId = geneId;
                StartIndex = startIndex;
            }

            public int GeneId { get; }

            public Memory<IResidue> Residues { get; }

            /// <summary>
            /// This is the only settable member and the constructor leaves it null; it is the slot
            /// exposed through IProteoformScoreCalculationCache.
            /// </summary>
            public IDictionary<string, IUnitArea> UnitAreasByFragmentationMethod { get; set; }

            public IBiologicalProteoform BiologicalProteoform => this;

            public string Sequence { get; }

            public IModificationIdentifier NTerminalModification { get; }

            public IModificationIdentifier CTerminalModification => null;

            public ICollection<IIndexedModificationIdentifier> Modifications { get; }

            public IResultChemicalProteoform Proteoform => this;

            public double MonoisotopicMass { get; }

            public double AverageMass { get; }

            public double GetMass(MassType massType)
            {
                switch (massType)
                {
                    case MassType.Monoisotopic: return MonoisotopicMass;
                    // Every mass type other than Monoisotopic falls through to AverageMass.
                    default: return AverageMass;
                }
            }

            public IProteinIsoformSummary Isoform => this;

            public IChemicalProteoform ChemicalProteoform => this;

            public int StartIndex { get; }

            /// <summary>
            /// Derived from the full sequence length: a 120-residue sequence gives 119, so with
            /// StartIndex 0 the candidate spans 0 to 119. An empty sequence gives -1.
            /// </summary>
            public int EndIndex { get => FullSequence.Length - 1; }

            string IBiologicalProteoform.Description => null;

            public ICollection<IProteinFeature> AppliedSequenceFeatures => null;

            public string IsoformAccession { get; }

            string IProteinIsoformSummary.AccessionNumber { get => IsoformAccession; }

            public IProteinEntrySummary ProteinEntry => this;

            public string IsoformDescription { get; }

            string IProteinIsoformSummary.Description => IsoformDescription;

            /// <summary>
            /// Kept private and surfaced only through the explicit IProteinIsoformSummary.Sequence.
            /// </summary>
            private string FullSequence { get; }

            string IProteinIsoformSummary.Sequence => FullSequence;

            public string EntryAccession { get; }

            string IProteinEntrySummary.AccessionNumber => EntryAccession;

            public string EntryDescription { get; }

            string IProteinEntrySummary.Description => EntryDescription;

            /// <summary>
            /// default for int? is null, so no taxon is reported.
            /// </summary>
            public int? TaxonId => default;
        }

        public class Parameters : SlidingCandidateProteoformProvider.SlidingParameters
        {
            public const string UnmodifiedCandidatesOnlyKey = "only_basic";
            public const string IncludeCrossReferencesKey = "includeCrossReferences";
            public const string ProtienEntryAccessionFilterKey = "protien_entry_accession_filter";
            public const string FilterIsoformsWithProteoforms = "filter_isoforms_with_proteoforms";

            public Parameters(
                ITolerance precursorTolerance,
                bool onlyConsiderSubsequences = false,
                bool unmodifiedCandidatesOnly = false,
                bool filterIsoformsWithProteoforms = true)
                : base(precursorTolerance, onlyConsiderSubsequences)
            {
                // Constructor arguments use overwriteValue to override any value already stored.
                // EnsureDefaultValues only fills the keys that are still missing when it passes
                // overwriteValue as false.
                SetParameter(UnmodifiedCandidatesOnlyKey, unmodifiedCandidatesOnly, overwriteValue: true);
                // As with the line above, the constructor value replaces any stored value.
                SetParameter(FilterIsoformsWithProteoforms, filterIsoformsWithProteoforms, overwriteValue: true);
            }

            public override void EnsureDefaultValues()
            {
                base.EnsureDefaultValues();
                SetParameter(UnmodifiedCandidatesOnlyKey, false, overwriteValue: false);
                SetParameter(IncludeCrossReferencesKey, false, overwriteValue: false);
                // These two calls give no overwriteValue argument, so they rely on SetParameter's
                // default for that argument.
                SetParameter(ProtienEntryAccessionFilterKey, string.Empty);
                SetParameter(FilterIsoformsWithProteoforms, true);
            }
        }

        private Parameters _parameters;
        /// <summary>
        /// Path handed to ProFormaFastaParser on each enumeration of GetCandidates.
        /// </summary>
        private readonly string _fastpPath;
        private readonly ICoreInformationProvider _infoProvider;

        public FastpCandidateProvider(string fastpPath, ICoreInformationProvider infoProvider, Parameters parameters)
            : base(parameters)
        {
            _parameters = parameters;
            _infoProvider = infoProvider;
            _fastpPath = fastpPath;
        }

        public override IEnumerable<ICandidateProteoform> GetCandidates(
            IEnumerable<ITarget> targets,
            IMessenger messenger,
            CancellationToken cancellationToken = default,
            IProgress<double> progress = null)
        {
            // This runs inside an iterator, so parsing happens on the first MoveNext, and
            // enumerating the result again parses the file again.
            var entries = new ProFormaFastaParser().ParseNew(_fastpPath);
            bool onlyConSub = _parameters.OnlyConsiderSubsequences;

            int entriesCount = 0;

            // No mass filter applies in this branch: the inherited GetCandidates(candidate,
            // targets, infoProvider) decides what each entry yields.
            if (onlyConSub)
            {
                foreach (ProFormaSequenceEntry entry in entries)
                {
                    var chemicalProteoform = ProteomicsUtilityExtended.GetChemicalProteoform(entry.ProFormaTerm, _infoProvider);
                    var candidate = CreateCandidateProteoform(entry, chemicalProteoform, _infoProvider);
                    foreach(var c in GetCandidates(candidate, targets, _infoProvider))
                    {
                        yield return c;
                    }
                    // Incremented after the inner loop, so every entry counts even if it yielded
                    // nothing. If the consumer stops early, the remaining entries are never
                    // counted.
                    entriesCount++;
                }

            }
            else
            {
                // The windows and mass type are computed once, before any entry is read, and
                // reused for every entry.
                var (ranges, precursorMassType) = GetMassRangeFilters(targets);

                foreach (ProFormaSequenceEntry entry in entries)
                {
                    var chemicalProteoform = ProteomicsUtilityExtended.GetChemicalProteoform(entry.ProFormaTerm, _infoProvider);

                    // The entry's mass is taken in the same mass type as the precursors, so it is
                    // compared against windows built from like masses.
                    var mass = ProteomicsUtilityExtended.GetProteoformMass(chemicalProteoform, _infoProvider).GetMass(precursorMassType);

                    // A candidate is yielded once for each range containing the mass. Without
                    // precursor windows, the single Range.DefaultRange is the only test.
                    foreach (var range in ranges)
                    {
                        if (range.IsInRange(mass))
                        {
                            yield return CreateCandidateProteoform(entry, chemicalProteoform, _infoProvider);
                        }
                    }

                    entriesCount++;

                }
            }

            // Reached only when enumeration runs to the end. A null messenger counts as having no
            // recipients, so nothing is sent.
            if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
            {
                messenger.Send(new TotalSearchSpaceIncreasedMessage(entriesCount));
            }
        }

        private Tuple<IEnumerable<Range>, MassType> GetMassRangeFilters(IEnumerable<ITarget> targets)
        {

            // Used as is when targets or the tolerance is null, so a missing filter still reports
            // monoisotopic.
            MassType precursorMassType = MassType.Monoisotopic;

            if (targets != null && _parameters.PrecursorTolerance != null)
            {
                // The mass type of the first precursor becomes the reference for all the others.
                precursorMassType = targets.SelectMany(t => t.Precursors).Select(p => p.MassType).FirstOrDefault();

                // Mixing, for example, one monoisotopic and one average precursor throws here,
                // before any range is built.
                if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
                    throw new ArgumentException("Precursors do not all have the same mass type.", "targets");

                var precursors = targets.SelectMany(x => x.Precursors);
                if (precursors.Any())
                {
                    var massRanges = precursors
                        .Select(p =>
                        {
                            var mass = p.Mass;
                            // The tolerance can depend on the mass. For a precursor at 10000 with
                            // tolerance 0.05, the window is 9999.95 to 10000.05.
                            var tolerance = _parameters.PrecursorTolerance.GetTolerance(mass);
                            return new Range(mass - tolerance, mass + tolerance);
                        })
                            .ToList();

                    // The per-precursor windows are combined by Range.Merge, and the merged result
                    // is returned as a list.
                    var ranges = Range.Merge(massRanges);

                    return Tuple.Create((IEnumerable<Range>)ranges.ToList(), precursorMassType);
                }
            }

            // This fallback covers null targets, a null tolerance, or targets with no precursors
            // at all.
            return Tuple.Create((IEnumerable<Range>)new Range[] { Range.DefaultRange }, precursorMassType);
        }

        /// <summary>
        /// Public static entry point so other code can build the same candidate shape from a parsed
        /// entry without a provider instance.
        /// </summary>
        public static ICandidateProteoform CreateCandidateProteoform(ProFormaSequenceEntry entry, IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            return GetCandidateProteoform(entry, chemicalProteoform, infoProvider);
        }

        private static ICandidateProteoform GetCandidateProteoform(ProFormaSequenceEntry entry, IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Residues, monoisotopic mass and average mass all come from the chemical proteoform,
            // not from the raw entry.
            var residues = ProteomicsUtilityExtended.GetResidues(chemicalProteoform, infoProvider);

            var monoIsotopicMass = ProteomicsUtilityExtended.GetProteoformMass(chemicalProteoform, infoProvider).GetMass(MassType.Monoisotopic);
            var averageMass = ProteomicsUtilityExtended.GetProteoformMass(chemicalProteoform, infoProvider).GetMass(MassType.Average);

            // The candidate spans the whole entry: the same sequence is passed as both Sequence
            // and FullSequence, and the start index is 0. Gene id is 0. One accession and
            // description serve as both the isoform and the protein entry.
            var candidateProteoform = new CandidateProteoform(
                residues,
                chemicalProteoform.Sequence,
                chemicalProteoform.Sequence,
                chemicalProteoform.NTerminalModification,
                chemicalProteoform.Modifications ?? new List<IIndexedModificationIdentifier>(),
                monoIsotopicMass,
                averageMass,
                entry.AccessionNumber != null ? entry.AccessionNumber : string.Empty,
                entry.Description,
                entry.AccessionNumber != null ? entry.AccessionNumber : string.Empty,
                entry.Description,
                0,
                0);

            return candidateProteoform;
        }
    }
}
