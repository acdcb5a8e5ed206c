/*
 * Contract for one cut-site prediction method, taking a sequence, before and after residue counts,
 * two rule flags, a z value and a cut probability.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace TopDown.Interfaces
{
    public interface INeuroPredMethod
    {
        /// <summary>
        /// Implementations predict cut sites over fullSequence.
        /// </summary>
        IEnumerable<Digestion.Neuro.INeuroPredCutSite> PredictSites(string fullSequence, int beforeAA, int afterAA, bool onlyBasic, bool ignoreRules, double zValue, double cutProb);
    }
}
