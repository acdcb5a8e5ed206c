/*
 * Builds a decoy by shuffling a candidate's residue order and carrying each modification to its
 * residue's new position. The decoy keeps the original's monoisotopic and average masses and its
 * biological proteoform. The result is rebuilt through CandidateProteoform.Create with the given
 * core information provider.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Results;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Search
{
    public class ShuffleCandidateProteoformFactory : IDecoyCandidateProteoformFactory
    {
        public ICandidateProteoform GenerateDecoy(ICandidateProteoform candidateProteoform,
            ICoreInformationProvider coreInformationProvider,
            Random random = null)
        {
            // One permutation entry per residue serves both to relocate modification indexes and
            // as sort keys for the sequence, so modifications follow their residues.
            var shuffleTranslation = RandomUtility.GetRandomPermutation(candidateProteoform.Residues.Length, random);

            var shuffledModifications = new List<IIndexedModificationIdentifier>();

            if (candidateProteoform.Proteoform.Modifications != null)
            {
                foreach (var modification in candidateProteoform.Proteoform.Modifications)
                {
                    var shuffledModification = new IndexedModificationIdentifier(modification,
                        shuffleTranslation[modification.Index], 1);
                    shuffledModifications.Add(shuffledModification);
                }
            }

            var arrayofShuffledAminoAcids = candidateProteoform.Proteoform.Sequence.ToArray();
            // Array.Sort reorders the characters by their keys: if the permutation holds 0..n-1
            // once each, the residue at p moves to shuffleTranslation[p], e.g. ABC with [2, 0, 1]
            // becomes BCA.
            Array.Sort(shuffleTranslation, arrayofShuffledAminoAcids);
            var shuffledResidues = new string(arrayofShuffledAminoAcids);

            var decoyFactory = new ResultChemicalProteoform(
                new DecoyChemicalProteoform(candidateProteoform.Proteoform, shuffledResidues, shuffledModifications),
                candidateProteoform.GetMass(MassType.Monoisotopic),
                candidateProteoform.GetMass(MassType.Average),
                candidateProteoform.Proteoform.BiologicalProteoform);
            
            return CandidateProteoform.Create(decoyFactory, coreInformationProvider);
        }

        /// <summary>
        /// Wraps supplied residues and a result proteoform, while GetMass always defers to the
        /// original candidate rather than to those residues.
        /// </summary>
        private class ShuffledCandidateProteoform : ICandidateProteoform
        {
            private ICandidateProteoform _original;
            

            public ShuffledCandidateProteoform(ICandidateProteoform original, IResidue[] residues, IResultChemicalProteoform resultChemicalProteoform)
            {
                _original = original;
                Residues = residues;
                Proteoform = resultChemicalProteoform;
            }

            public IResultChemicalProteoform Proteoform { get; }

            public Memory<IResidue> Residues { get; }

            public double GetMass(MassType massType)
            {
                return _original.GetMass(massType);
            }
        }
        
        
    }
}
