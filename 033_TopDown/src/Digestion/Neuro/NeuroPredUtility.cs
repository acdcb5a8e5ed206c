using MathNet.Numerics.Distributions;
using System.Collections.Generic;
using TopDown.Interfaces;

namespace TopDown.Digestion.Neuro
{



    public static class NeuroPredUtility

    {


        /// <summary>
        /// Predicts digestion fragments using the NeuroPred method provider
        /// </summary>
        /// <param name="neuroPredMethod">method for neural net digestion</param>
        /// <param name="parameters">Neuropred parameters</param>
        /// <param name="sequence">protein sequence to digest</param>
        /// <returns></returns>
        public static IEnumerable<INeuroPredCutSite> PredictFragments(this INeuroPredMethod neuroPredMethod, NeuroPred parameters, string sequence)
        {

            // Alpha is split across both tails for a two-sided bound. For example, alpha 0.05
            // gives 0.975, and the standard normal maps that to z ≈ 1.96.
            var temp = 1.0 - parameters.Alpha / 2;
                var z = new Normal().InverseCumulativeDistribution(temp);
            return neuroPredMethod.PredictSites(sequence, parameters.BeforeAa, parameters.AfterAa, parameters.BasicOnly, parameters.IgnoreRules, z, parameters.CutProb);

        }



    }




}
