/*
 * Pairs a result chemical proteoform with a per-residue array in which each modified position is
 * wrapped in a ModifiedResidue. Static factories build it from a result proteoform, a bare
 * chemical proteoform or the older results model; the last two can leave biological information
 * out. Mass is read from the proteoform, not from the residues. Residue and modification lookups
 * rely on the core information provider also implementing the residue and modification provider
 * interfaces.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using IResidueProvider = TopDownProteomics.Biochemistry.IResidueProvider;

namespace TopDown.Search
{
    public class CandidateProteoform : ICandidateProteoform
    {
        /// <summary>
        /// A placeholder for candidates that have no biological information: any member read throws
        /// NotImplementedException, so code reaching Proteoform.BiologicalProteoform on such a
        /// candidate fails.
        /// </summary>
        private class ThrowingBiologicalProteoform : IBiologicalProteoform
        {
            public IProteinIsoformSummary Isoform => throw new NotImplementedException();

            public IChemicalProteoform ChemicalProteoform => throw new NotImplementedException();

            public int StartIndex => throw new NotImplementedException();

            public int EndIndex => throw new NotImplementedException();

            public string Description => throw new NotImplementedException();

            public ICollection<IProteinFeature> AppliedSequenceFeatures => throw new NotImplementedException();
        }

        /// <summary>
        /// The private constructor means instances come only from the static factories; the array
        /// is exposed as Memory over the same storage.
        /// </summary>
        private CandidateProteoform(IResultChemicalProteoform proteoform, IResidue[] sequence)
        {
            Proteoform = proteoform;
            Residues = sequence;
        }

        public IResultChemicalProteoform Proteoform { get; set; }

        public Memory<IResidue> Residues { get; set; }

        /// <summary>
        /// Gets the mass of this instance.
        /// </summary>
        /// <returns>The mass of the requested type.</returns>
        public double GetMass(TopDownProteomics.Chemistry.MassType massType)
        {
            // Relies on the proteoform object also being an IDualMass.
            return ((IDualMass)Proteoform).GetMass(massType);
        }

        public static CandidateProteoform Create(IResultChemicalProteoform resultChemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            var residues = GetResidues(resultChemicalProteoform, coreInformationProvider);
            return new CandidateProteoform(resultChemicalProteoform, residues);
        }

        public static CandidateProteoform CreateWithoutBiologicalInfo(IChemicalProteoform chemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            var residues = GetResidues(chemicalProteoform, coreInformationProvider);
            // Here the mass is computed from the residue array, so modifications already wrapped
            // into residues are included.
            var dualMass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, coreInformationProvider);
            // Monoisotopic and average values are both taken from the computed dual mass and
            // paired with the throwing placeholder.
            return new CandidateProteoform(new ResultChemicalProteoform(chemicalProteoform, dualMass.GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic), dualMass.GetMass(TopDownProteomics.Chemistry.MassType.Average), new ThrowingBiologicalProteoform()), residues);
        }

        /// <summary>
        /// Candidate for a proteoform of the older results model: its sequence, residue and
        /// terminal modifications, its masses and its first isoform are carried over (no biological
        /// information when it has no isoform).
        /// </summary>
        public static CandidateProteoform Create(Results.Proteoform proteoform, ICoreInformationProvider coreInformationProvider)
        {
            // Rebuilds a chemical proteoform from the unmodified sequence, the terminal
            // modifications and each indexed modification of the older model.
            var chemicalProteoform = new ChemicalProteoform(proteoform.UnmodifiedSequence)
            {
                NTerminalModification = proteoform.NTerminalModification,
                CTerminalModification = proteoform.CTerminalModification
            };
            foreach (var modification in proteoform.Modifications)
            {
                chemicalProteoform.AddModification(modification.Index, new ModificationIdentifier(modification.ModificationSetId, modification.ModificationId));
            }

            var residues = GetResidues(chemicalProteoform, coreInformationProvider);
            var pair = proteoform.GetFirstOrDefaultProteoformIsoformPair();
            // Applied sequence features are left null in the biological proteoform built here.
            IBiologicalProteoform biologicalProteoform = pair == null ? new ThrowingBiologicalProteoform() : new BiologicalProteoform(pair.Isoform, chemicalProteoform, null, pair.StartIndex, pair.EndIndex);
            // Masses are copied from the older proteoform rather than recomputed from the
            // residues.
            return new CandidateProteoform(new ResultChemicalProteoform(chemicalProteoform, proteoform.MonoisotopicMass, proteoform.AverageMass, biologicalProteoform), residues);
        }

        /// <summary>
        /// The formula of the whole proteoform: water, the residues and all its modifications.
        /// </summary>
        public TopDownProteomics.Chemistry.ChemicalFormula GetChemicalFormula(ICoreInformationProvider coreInformationProvider)
        {
            return ProteomicsUtilityExtended.GetChemicalFormula(Proteoform, coreInformationProvider);
        }

        /// <summary>
        /// The residue array is used as given, with no check that it matches the proteoform's
        /// sequence length.
        /// </summary>
        public static CandidateProteoform CreateWithCustomResidues(IResultChemicalProteoform resultChemicalProteoform, IResidue[] residues)
        {
            var residues2 = residues;
            return new CandidateProteoform(resultChemicalProteoform, residues2);
        }

        /// <summary>
        /// Builds one residue per sequence character, then wraps indexed modifications, then
        /// terminal ones. A residue carrying both an indexed and a terminal modification ends up
        /// wrapped twice, and a one-residue sequence can receive both terminal mods on the same
        /// residue. An empty sequence with a terminal modification throws IndexOutOfRangeException.
        /// </summary>
        private static IResidue[] GetResidues(IChemicalProteoform chemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            var residues = new IResidue[chemicalProteoform.Sequence.Length];
            for (int i = 0; i < residues.Length; i++)
            {
                residues[i] = (coreInformationProvider as IResidueProvider).GetResidue(chemicalProteoform.Sequence[i]);
            }

            if (chemicalProteoform.Modifications != null)
            {
                foreach (var modIdentifier in chemicalProteoform.Modifications)
                {
                    residues[modIdentifier.Index] = new ModifiedResidue(residues[modIdentifier.Index], (coreInformationProvider as IModificationProvider).GetModification(modIdentifier));
                }
            }

            if (chemicalProteoform.NTerminalModification != null)
            {
                residues[0] = new ModifiedResidue(residues[0], (coreInformationProvider as IModificationProvider).GetModification(chemicalProteoform.NTerminalModification));
            }

            if (chemicalProteoform.CTerminalModification != null)
            {
                residues[^1] = new ModifiedResidue(residues[^1], (coreInformationProvider as IModificationProvider).GetModification(chemicalProteoform.CTerminalModification));
            }

            return residues;
        }
    }
}
