// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// One element of a parsed formula, linked to the next through Next. It holds the element's
    /// isotopes (masses and abundances, abundances summing to 1, most abundant first) and, once a
    /// distribution has been made, the table of combinations for Quantity atoms: _masses and
    /// _abundances, of which the first _tableElementsAllocated entries are live, sorted by
    /// increasing abundance. The tables are worked on directly by the distribution code.
    /// </summary>
    [Serializable]
    public class ElementList : IEnumerable<ElementList>
    {
        internal int _index;
        internal int _numberOfIsotopes;
        internal double[] _isotopeMasses;
        internal double[] _isotopeAbundances;
        internal int[] _realIsotopes;
        internal double[] _masses;
        internal double[] _abundances;
        internal int _tableElementsAllocated;

        public ElementList()
        {
            IsotopeMnemonic = string.Empty;
            _isotopeMasses = new double[0];
            _isotopeAbundances = new double[0];
            _realIsotopes = new int[0];
        }

        /// <summary>
        /// An element of the formula. The isotopes are given in table order; they are kept most
        /// abundant first and normalized to an abundance sum of 1. RealIsotope gives back the
        /// table position of a kept isotope.
        /// </summary>
        public ElementList(string mnemonic, int nominalMass, int quantity, double[] isotopeMasses, double[] isotopeAbundances, int index)
        {
            IsotopeMnemonic = mnemonic;
            IsotopeNominalMass = nominalMass;
            Quantity = quantity;
            _index = index;
            int n = isotopeMasses.Length;
            var order = new int[n];
            for (int i = 0; i < n; i++)
            {
                order[i] = i;
            }
            var keys = (double[])isotopeAbundances.Clone();
            for (int i = 0; i < n; i++)
            {
                keys[i] = -keys[i];
            }
            Array.Sort(keys, order);
            double sum = 0;
            foreach (double a in isotopeAbundances)
            {
                sum += a;
            }
            if (sum <= 0)
            {
                sum = 1;
            }
            _numberOfIsotopes = n;
            _isotopeMasses = new double[n];
            _isotopeAbundances = new double[n];
            _realIsotopes = new int[n];
            for (int i = 0; i < n; i++)
            {
                _isotopeMasses[i] = isotopeMasses[order[i]];
                _isotopeAbundances[i] = isotopeAbundances[order[i]] / sum;
                _realIsotopes[i] = order[i];
            }
        }

        /// <summary>
        /// A copy of one link (not of the chain): the same element, quantity and tables, with no
        /// Next.
        /// </summary>
        public ElementList(ElementList from)
        {
            CopyFrom(from);
            Next = null;
        }

        public ElementList Next { get; set; }

        public string IsotopeMnemonic { get; set; }

        public int IsotopeNominalMass { get; set; }

        public int Quantity { get; set; }

        public int NumberOfIsotopes => _numberOfIsotopes;

        /// <summary>
        /// Descriptions of each table entry, in step with the table; null when not asked for.
        /// </summary>
        public List<SimulatedIsotope>[] Simulated { get; set; }

        /// <summary>
        /// Set when the tables are shared with a cache and must not be changed in place.
        /// </summary>
        public bool SharedData { get; set; }

        /// <summary>
        /// Identifies element, isotopes and quantity, for caching the element's table.
        /// </summary>
        public string Key
        {
            get
            {
                var key = new StringBuilder();
                key.Append(IsotopeMnemonic).Append('/').Append(IsotopeNominalMass).Append('/').Append(Quantity);
                for (int i = 0; i < _numberOfIsotopes; i++)
                {
                    key.Append('/').Append(_isotopeMasses[i].ToString("R", CultureInfo.InvariantCulture))
                       .Append(':').Append(_isotopeAbundances[i].ToString("R", CultureInfo.InvariantCulture));
                }
                return key.ToString();
            }
        }

        /// <summary>
        /// Mass of one atom in its most abundant isotope.
        /// </summary>
        public double MonoisotopicMass => _numberOfIsotopes > 0 ? _isotopeMasses[0] : 0;

        /// <summary>
        /// The peak of the chain from here on with every atom in its most abundant isotope.
        /// </summary>
        public PatternPoint MonoisotopicPeak
        {
            get
            {
                double mass = 0;
                double abundance = 1;
                for (ElementList e = this; e != null; e = e.Next)
                {
                    if (e._numberOfIsotopes == 0)
                    {
                        continue;
                    }
                    mass += e.Quantity * e._isotopeMasses[0];
                    abundance *= Math.Pow(e._isotopeAbundances[0], e.Quantity);
                }
                return new PatternPoint { Mass = mass, Abundance = abundance };
            }
        }

        public double GetIsotopeMass(int index)
        {
            return _isotopeMasses[index];
        }

        public double GetIsotopeAbundance(int index)
        {
            return _isotopeAbundances[index];
        }

        /// <summary>
        /// The element-table position of the isotope kept at offset.
        /// </summary>
        public int RealIsotope(int offset)
        {
            return _realIsotopes[offset];
        }

        /// <summary>
        /// Takes over everything of another link except Next.
        /// </summary>
        public void CopyFrom(ElementList from)
        {
            _index = from._index;
            _numberOfIsotopes = from._numberOfIsotopes;
            _isotopeMasses = from._isotopeMasses;
            _isotopeAbundances = from._isotopeAbundances;
            _realIsotopes = from._realIsotopes;
            _masses = from._masses;
            _abundances = from._abundances;
            _tableElementsAllocated = from._tableElementsAllocated;
            IsotopeMnemonic = from.IsotopeMnemonic;
            IsotopeNominalMass = from.IsotopeNominalMass;
            Quantity = from.Quantity;
            Simulated = from.Simulated;
            SharedData = from.SharedData;
        }

        public IEnumerator<ElementList> GetEnumerator()
        {
            for (ElementList e = this; e != null; e = e.Next)
            {
                yield return e;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Lowest and highest of the first count values.
        /// </summary>
        public static Tuple<double, double> FindMinMax(double[] values, int count)
        {
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int i = 0; i < count; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
                if (values[i] > max)
                {
                    max = values[i];
                }
            }
            return Tuple.Create(min, max);
        }

        /// <summary>
        /// Average mass of the molecule and its mass with every atom in its heaviest isotope, both
        /// per charge (m/z) when charge is not 0.
        /// </summary>
        public static void CalculateStatsFast(ElementList list, int charge, out double averageIsotopeMass, out double largestIsotopeMass)
        {
            averageIsotopeMass = 0;
            largestIsotopeMass = 0;
            for (ElementList e = list; e != null; e = e.Next)
            {
                double average = 0;
                double largest = 0;
                for (int i = 0; i < e._numberOfIsotopes; i++)
                {
                    average += e._isotopeMasses[i] * e._isotopeAbundances[i];
                    largest = Math.Max(largest, e._isotopeMasses[i]);
                }
                averageIsotopeMass += e.Quantity * average;
                largestIsotopeMass += e.Quantity * largest;
            }
            if (charge != 0)
            {
                averageIsotopeMass /= Math.Abs(charge);
                largestIsotopeMass /= Math.Abs(charge);
            }
        }

        /// <summary>
        /// As CalculateStatsFast, also giving the parsed elements as text, e.g. "C6 H12 O6" (an
        /// isotope label as "[13]C2").
        /// </summary>
        public static string CalculateStats(ElementList list, int charge, out double averageIsotopeMass, out double largestIsotopeMass)
        {
            CalculateStatsFast(list, charge, out averageIsotopeMass, out largestIsotopeMass);
            var text = new StringBuilder();
            for (ElementList e = list; e != null; e = e.Next)
            {
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                if (e._numberOfIsotopes == 1 && e.IsotopeNominalMass != 0 && e.Labelled)
                {
                    text.Append('[').Append(e.IsotopeNominalMass.ToString(CultureInfo.InvariantCulture)).Append(']');
                }
                text.Append(e.IsotopeMnemonic).Append(e.Quantity.ToString(CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>
        /// Set when the link stands for one chosen isotope ([13]C) rather than the natural element.
        /// </summary>
        public bool Labelled { get; set; }
    }
}
