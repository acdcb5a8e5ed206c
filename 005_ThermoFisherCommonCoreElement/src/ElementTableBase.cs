using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Element;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// An element table held as arrays. Row e of Weights and Abundances describes element e:
    /// entry 0 holds the number of isotopes n, entries 1..n the isotope masses (or abundances,
    /// as fractions), most abundant first. Subclasses fill the table through AddElement.
    /// </summary>
    [Serializable]
    public abstract class ElementTableBase : IElementTable
    {
        private readonly List<string> _symbols = new List<string>();
        private readonly List<double[]> _weights = new List<double[]>();
        private readonly List<double[]> _abundances = new List<double[]>();
        private readonly List<double> _ringDoubleBond = new List<double>();

        public double[][] Weights => _weights.ToArray();

        public double[][] Abundances => _abundances.ToArray();

        public int Count => _symbols.Count;

        public string Symbol(int index)
        {
            return _symbols[index];
        }

        /// <summary>
        /// Adds an element: its symbol, the rings-plus-double-bonds an atom adds ((valence - 2) / 2)
        /// and its isotopes as mass, abundance pairs.
        /// </summary>
        protected void AddElement(string symbol, double ringDoubleBond, params double[] massAbundancePairs)
        {
            int n = massAbundancePairs.Length / 2;
            var masses = new double[n];
            var abundances = new double[n];
            for (int i = 0; i < n; i++)
            {
                masses[i] = massAbundancePairs[2 * i];
                abundances[i] = massAbundancePairs[2 * i + 1];
            }
            Array.Sort(abundances, masses);
            Array.Reverse(abundances);
            Array.Reverse(masses);
            var weightRow = new double[n + 1];
            var abundanceRow = new double[n + 1];
            weightRow[0] = n;
            abundanceRow[0] = n;
            Array.Copy(masses, 0, weightRow, 1, n);
            Array.Copy(abundances, 0, abundanceRow, 1, n);
            _symbols.Add(symbol);
            _weights.Add(weightRow);
            _abundances.Add(abundanceRow);
            _ringDoubleBond.Add(ringDoubleBond);
        }

        /// <summary>
        /// Row of the element with this symbol (exact case), or -1.
        /// </summary>
        public int FindElement(string symbol)
        {
            return _symbols.IndexOf(symbol);
        }

        public ElementIsotopes FindIsotopes(string symbol)
        {
            int index = FindElement(symbol);
            if (index < 0)
            {
                return null;
            }
            int n = (int)_weights[index][0];
            var weights = new double[n];
            var abundances = new double[n];
            Array.Copy(_weights[index], 1, weights, 0, n);
            Array.Copy(_abundances[index], 1, abundances, 0, n);
            return new ElementIsotopes
            {
                Name = symbol,
                Weights = weights,
                Abundances = abundances,
                RingDoubleBond = _ringDoubleBond[index]
            };
        }

        /// <summary>
        /// Position of the first c in text, or -1 (text may be null).
        /// </summary>
        public static int IndexOf(string text, char c)
        {
            return text == null ? -1 : text.IndexOf(c);
        }
    }
}
