/*
 * Holds an element's name, isotope weights and abundances, and two display settings; the public
 * WeightsArray and AbundanceArray methods copy arrays in and out, while the internal Weights and
 * Abundances properties pass the stored arrays themselves.
 */
using System;

namespace ThermoFisher.CommonCore.Element
{
    [Serializable]
    public class ElementIsotopes
    {
        private double[] _weights;
        private double[] _abundances;

        public string Name { get; set; }

        internal double[] Weights
        {
            get => _weights;
            set => _weights = value;
        }

        /// <summary>
        /// A null argument is ignored and the previous weights stay.
        /// </summary>
        public void WeightsArray(double[] isotopeWeights)
        {
            if (isotopeWeights != null)
            {
                _weights = isotopeWeights.Clone() as double[];
            }
        }

        /// <summary>
        /// Returns a new copy on each call; weights must have been set first.
        /// </summary>
        public double[] WeightsArray()
        {
            return _weights.Clone() as double[];
        }

        public double RingDoubleBond { get; set; }

        private bool _showFirst = true;
        public bool ShowFirst
        {
            get => _showFirst;
            set => _showFirst = value;
        }

        internal double[] Abundances
        {
            get => _abundances;
            set => _abundances = value;
        }

        public void AbundanceArray(double[] isotopeAbundances)
        {
            if (isotopeAbundances != null)
            {
                _abundances = isotopeAbundances.Clone() as double[];
            }
        }

        public double[] AbundanceArray()
        {
            return _abundances.Clone() as double[];
        }
    }
}
