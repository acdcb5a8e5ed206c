using System;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.IO;
using TopDown.Results;
using TopDown.Tools;
using TopDown.Proteomics;

namespace TopDown
{
    public static class LegacyUtility
    {

        #region Create HitResult from resid string

        public static ChemicalProteoform CreateProteoformFromResidString(int proteinFormId, string resid,
            Interfaces.ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var sequenceModInfo = resid.ConvertResidToSequence(informationProvider);
            return CreateProteoformFromResidStringAux(sequenceModInfo, proteinFormId, informationProvider, translateNTerminalModification);
        }

        private static ChemicalProteoform CreateProteoformFromResidStringAux(SequenceModificationInfo info, int proteinFormId,
            Interfaces.ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var proteoform = ChemicalProteoform.CreateDummyProteoform(proteinFormId);
            proteoform.Sequence = info.Sequence;

            var unmodifiedMass = Utility.GetUnmodifiedSequenceMass(info.Sequence, informationProvider);

            var monoisotopicMass = unmodifiedMass.MonoisotopicMass;
            var averageMass = unmodifiedMass.AverageMass;
            for (var i = 0; i < info.Features.Count; i++)
            {
                var feature = info.Features[i];
                var mod = informationProvider.GetModification(feature.ModificationSetId, feature.ModificationId);
                var translatedToNTerminal = false;
                if (translateNTerminalModification && feature.StartIndex == 0)
                {
                    // When the feature is on the first residue and its id falls in this set, it is
                    // recorded as a PSI-MOD 1458 N-terminal modification instead of a residue
                    // modification.
                    if (mod.ModificationId >= 41 && mod.ModificationId <= 56 || mod.ModificationId == 354 || mod.ModificationId == 364) // Resid N-terminal modifications
                    {
                        proteoform.NTerminalModification = new ProteoformTerminalModification("PSI-MOD", 1458); // N-terminal acetylation
                        translatedToNTerminal = true;
                    }
                }
                if (!translatedToNTerminal)
                {
                    proteoform.AddModification(feature.StartIndex, feature);
                }
                // The mass delta is added whether or not the feature was moved to the N-terminus,
                // so the total mass stays the same either way.
                var aminoAcid = informationProvider.GetAminoAcid(info.Sequence[feature.StartIndex]);
                monoisotopicMass += mod.GetDeltaMass(aminoAcid, MassType.Monoisotopic);
                averageMass += mod.GetDeltaMass(aminoAcid, MassType.Average);
            }
            proteoform.MonoisotopicMass = monoisotopicMass;
            proteoform.AverageMass = averageMass;
            // Hashes only the residue modifications, so a translated N-terminal modification is
            // not part of the hash.
            proteoform.HashCode = EncryptionUtility.CreateProteoformModificationsHash(proteoform.Modifications);
            proteoform.PriorWeight = 1.0;
            return proteoform;
        }

        public static Interfaces.ICandidateProteoform CreateCandidateProteoformFromResidString(int proteinFormId, string resid, Interfaces.ICoreInformationProvider informationProvider, bool translateNTerminalModification = true)
        {
            var info = resid.ConvertResidToSequence(informationProvider);
            var proteoform = CreateProteoformFromResidStringAux(info, proteinFormId, informationProvider, translateNTerminalModification);
            // Residue arrays cover the whole sequence, from index 0 to Length - 1.
            var aa = Utility.GetAminoAcids(proteoform, proteoform.Modifications.ToArray(), 0, proteoform.Sequence.Length - 1, informationProvider);

            // Custom masses are applied after the proteoform is built, so they are added to the
            // masses but not to its modification list or hash.
            for (var i = 0; i < info.CustomModificationIndexes.Count; i++)
            {
                var massPair = info.CustomModificationIndexes[i];
                proteoform.MonoisotopicMass += massPair.Mass;
                // A custom modification has one mass, used for both monoisotopic and average.
                proteoform.AverageMass += massPair.Mass;
                aa.ForwardAminoAcids[massPair.Index] = new CustomModifiedAminoAcid(aa.ForwardAminoAcids[massPair.Index], massPair.Mass, massPair.Mass);
                // The reverse array runs backwards, so forward index i maps to Length - i - 1;
                // with length 10, index 2 maps to 7.
                aa.ReverseAminoAcids[aa.ReverseAminoAcids.Length - massPair.Index - 1] = new CustomModifiedAminoAcid(aa.ReverseAminoAcids[aa.ReverseAminoAcids.Length - massPair.Index - 1], massPair.Mass, massPair.Mass);
            }
            return CandidateProteoform.CreateWithoutNulls(proteoform, aa.ForwardAminoAcids, aa.ReverseAminoAcids);
        }

        #endregion
    }
}
