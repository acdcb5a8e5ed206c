namespace TopDown.Scoring
{
    using Biochemistry;
    using TopDownProteomics.Biochemistry;
    using Search;
    using System.Collections.Generic;
    using TopDown.Results;

    /// <summary>
    /// Weights a backbone cleavage by the residues on either side of it; only the private
    /// multiplier is shown here.
    /// </summary>
    public class McLuckeyScore
    {
        public string Name => "mcluckey_score";

        private static double getMultiplier(
            int i,
            Terminus terminus,
            IList<IResidue> sequence)
        {
            // Start at the first position in the sequence we looked down.
            int startingPosition = terminus == Terminus.N ? i - 1 : sequence.Count - i - 1;

            // The residues for positions startingPosition and startingPosition + 1
            // flank the cleavage site.
            char nAminoAcid = sequence[startingPosition + 1].Symbol;
            char cAminoAcid = sequence[startingPosition].Symbol;

            // The cleavage weight is the sum of the weights from the following two sections.
            double cleavageProbability = 0.0;
            // The residue after the cleavage site adds 5 when it is proline. The before-site
            // residue adds at most one of D, K or E, so the largest weight is 10.
            if (nAminoAcid == 'P')
                cleavageProbability += 5;

            if (cAminoAcid == 'D')
                cleavageProbability += 5;
            else if (cAminoAcid == 'K')
                cleavageProbability += 4;
            else if (cAminoAcid == 'E')
                cleavageProbability += 2;

            // No listed residue gives a neutral multiplier of 1 rather than 0, so multiplying by
            // the result never zeroes a score.
            if (cleavageProbability <= 0.0)
                return 1;

            return cleavageProbability;
        }
    }
}
