/*
 * Builds proteoforms from a RESID-style sequence string: the string is parsed into a sequence plus
 * modification features, and a proteoform is filled with modifications, monoisotopic and average
 * masses and a hash. The candidate variant then adds custom mass shifts to both masses and to
 * individual residues. Both public methods share the private builder, so mass and modification
 * rules are the same for each.
 */
using System;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.IO;
using TopDown.Results;
using TopDown.Tools;
using TopDown.Proteomics;
using TopDown.Search;
using ChemicalProteoform = TopDown.Results.Proteoform;

namespace TopDown
{
    public static class LegacyUtility
    {

        #region Create HitResult from resid string

        public static ChemicalProteoform CreateProteoformFromResidString(int proteinFormId, string resid,
            ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var sequenceModInfo = resid.ConvertResidToSequence(informationProvider);
            return CreateProteoformFromResidStringAux(sequenceModInfo, proteinFormId, informationProvider, translateNTerminalModification);
        }

        private static ChemicalProteoform CreateProteoformFromResidStringAux(SequenceModificationInfo info, int proteinFormId,
            ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var proteoform = ChemicalProteoform.CreateDummyProteoform(proteinFormId);
            proteoform.UnmodifiedSequence = info.Sequence;

            var unmodifiedMass = ProteomicsUtilityExtended.GetUnmodifiedSequenceMass(info.Sequence, informationProvider);

            // Masses start from the unmodified sequence and grow by each feature's delta mass,
            // including features moved to the N-terminus, so the mass reflects the parsed
            // modification rather than the one recorded.
            var monoisotopicMass = unmodifiedMass.GetMass(MassType.Monoisotopic);
            var averageMass = unmodifiedMass.GetMass(MassType.Average);
            for (var i = 0; i < info.Features.Count; i++)
            {
                var feature = info.Features[i];
                var mod = informationProvider.GetModification(new ModificationIdentifier(feature.ModificationSetId, feature.ModificationId));
                var translatedToNTerminal = false;
                // Only a feature at index 0 can be moved: for example, id 42 at index 0 becomes
                // the N-terminal modification and is left out of the modification list, while the
                // same id at index 3 is added normally.
                if (translateNTerminalModification && feature.StartIndex == 0)
                {
                    if (mod.ModificationId >= 41 && mod.ModificationId <= 56 || mod.ModificationId == 354 || mod.ModificationId == 364) // Resid N-terminal modifications
                    {
                        proteoform.NTerminalModification = new ProteoformTerminalModification("PSI-MOD", 1458); // N-terminal acetylation
                        translatedToNTerminal = true;
                    }
                }
                if (!translatedToNTerminal)
                {
                    proteoform.AddModification(feature.StartIndex, feature.ModificationSetId, feature.ModificationId);
                }
                monoisotopicMass += mod.GetDeltaMass(MassType.Monoisotopic);
                averageMass += mod.GetDeltaMass(MassType.Average);
            }
            proteoform.MonoisotopicMass = monoisotopicMass;
            proteoform.AverageMass = averageMass;
            // The hash is built after the loop from the modification list alone, so a feature
            // moved to the N-terminus does not affect it.
            proteoform.HashCode = ProteomicsUtility.CreateHashFromModifications(proteoform.Modifications.Select(m => new IndexedModificationIdentifier(new ModificationIdentifier(m.ModificationSetId, m.ModificationId), m.Index)));
            proteoform.PriorWeight = 1.0;
            return proteoform;
        }

        public static ICandidateProteoform CreateCandidateProteoformFromResidString(int proteinFormId, string resid, ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var info = resid.ConvertResidToSequence(informationProvider);
            var proteoform = CreateProteoformFromResidStringAux(info, proteinFormId, informationProvider, translateNTerminalModification);
            var aa = CandidateProteoform.Create(proteoform, informationProvider).Residues.ToArray();

            // Each custom mass is one value added equally to monoisotopic and average mass; for
            // 14.0 at index 2, both masses rise by 14.0 and residue 2 is wrapped. An index outside
            // the residue array throws.
            for (var i = 0; i < info.CustomModificationIndexes.Count; i++)
            {
                var massPair = info.CustomModificationIndexes[i];
                proteoform.MonoisotopicMass += massPair.Mass;
                proteoform.AverageMass += massPair.Mass;
                aa[massPair.Index] = new ModifiedResidue(aa[massPair.Index], new CustomMassModification(massPair.Mass));
            }
            // The core candidate keeps no reverse residue array; it is made after the loop so it takes the custom masses.
            return CandidateProteoform.CreateWithCustomResidues(CandidateProteoform.Create(proteoform, informationProvider).Proteoform, aa);
        }

        #endregion
    }
}
