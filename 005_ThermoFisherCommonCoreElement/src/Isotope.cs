using System;
using System.Globalization;
using ThermoFisher.CommonCore.Element;

namespace ThermoFisher.CommonCore.Data
{
    /// <summary>
    /// An isotope that a composition search may use, with the lowest and highest number of atoms
    /// allowed. The limits are counts, or mass percentages of the target mass when Relative is
    /// set; InitializeIsotopeLimits turns them into counts for a target. Two isotopes are equal
    /// when symbol and nominal mass agree.
    /// </summary>
    [Serializable]
    public class Isotope
    {
        internal bool _free;

        public Isotope()
        {
            Symbol = string.Empty;
        }

        public Isotope(Isotope from)
        {
            Symbol = from.Symbol;
            NominalMass = from.NominalMass;
            Mass = from.Mass;
            DoubleBondEquiv = from.DoubleBondEquiv;
            LowLimit = from.LowLimit;
            HighLimit = from.HighLimit;
            Relative = from.Relative;
            HasNominalMassString = from.HasNominalMassString;
            IsotopeLowLimit = from.IsotopeLowLimit;
            IsotopeHighLimit = from.IsotopeHighLimit;
            _free = from._free;
        }

        public string Symbol { get; set; }

        public int NominalMass { get; set; }

        public double Mass { get; set; }

        /// <summary>
        /// Rings plus double bonds that one atom adds.
        /// </summary>
        public double DoubleBondEquiv { get; set; }

        public double LowLimit { get; set; }

        public double HighLimit { get; set; }

        public bool Relative { get; set; }

        /// <summary>
        /// Set when the isotope is not the element's reference isotope, so formulas name it with
        /// its nominal mass, as in [13]C.
        /// </summary>
        public bool HasNominalMassString { get; set; }

        public string NominalMassString => "[" + NominalMass.ToString(CultureInfo.InvariantCulture) + "]";

        /// <summary>
        /// Count limits for the current target, set by InitializeIsotopeLimits.
        /// </summary>
        public int IsotopeLowLimit { get; private set; }

        public int IsotopeHighLimit { get; private set; }

        public int GetIsotopeLowLimit(double targetMass)
        {
            if (!Relative)
            {
                return (int)LowLimit;
            }
            return Mass <= 0 ? 0 : (int)Math.Ceiling(LowLimit / 100.0 * targetMass / Mass);
        }

        public int GetIsotopeHighLimit(double targetMass)
        {
            if (!Relative)
            {
                return (int)HighLimit;
            }
            return Mass <= 0 ? 0 : (int)Math.Floor(HighLimit / 100.0 * targetMass / Mass);
        }

        public void InitializeIsotopeLimits(double targetMass)
        {
            IsotopeLowLimit = GetIsotopeLowLimit(targetMass);
            IsotopeHighLimit = GetIsotopeHighLimit(targetMass);
        }

        /// <summary>
        /// The isotope of element symbol with this nominal mass (0: the element's most abundant
        /// isotope) from the table, allowed lowCount to highCount times. Null when the table lacks
        /// the element or the isotope.
        /// </summary>
        public static Isotope FromSymbol(IElementTable table, string symbol, int nominalMass, int lowCount, int highCount)
        {
            Isotope isotope = Create(table, symbol, nominalMass);
            if (isotope != null)
            {
                isotope.LowLimit = lowCount;
                isotope.HighLimit = highCount;
            }
            return isotope;
        }

        /// <summary>
        /// As the count overload, with limits given as mass percentages of the target.
        /// </summary>
        public static Isotope FromSymbol(IElementTable table, string symbol, int nominalMass, double lowPercent, double highPercent)
        {
            Isotope isotope = Create(table, symbol, nominalMass);
            if (isotope != null)
            {
                isotope.LowLimit = lowPercent;
                isotope.HighLimit = highPercent;
                isotope.Relative = true;
            }
            return isotope;
        }

        private static Isotope Create(IElementTable table, string symbol, int nominalMass)
        {
            ElementIsotopes element = table.FindIsotopes(symbol);
            if (element == null || element.Weights == null || element.Weights.Length == 0)
            {
                return null;
            }
            double[] weights = element.Weights;
            int reference = (int)(weights[0] + 0.5);
            if (nominalMass == 0)
            {
                nominalMass = reference;
            }
            for (int i = 0; i < weights.Length; i++)
            {
                if ((int)(weights[i] + 0.5) == nominalMass)
                {
                    return new Isotope
                    {
                        Symbol = symbol,
                        NominalMass = nominalMass,
                        Mass = weights[i],
                        DoubleBondEquiv = element.RingDoubleBond,
                        HasNominalMassString = nominalMass != reference
                    };
                }
            }
            return null;
        }

        public static int CompareNominalMasses(Isotope x, Isotope y)
        {
            return x.NominalMass.CompareTo(y.NominalMass);
        }

        public override bool Equals(object obj)
        {
            return obj is Isotope other && string.Equals(Symbol, other.Symbol, StringComparison.Ordinal) && NominalMass == other.NominalMass;
        }

        public override int GetHashCode()
        {
            return (Symbol ?? string.Empty).GetHashCode() ^ NominalMass;
        }

        public static bool operator ==(Isotope a, Isotope b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(Isotope a, Isotope b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return (HasNominalMassString ? NominalMassString : string.Empty) + Symbol;
        }
    }
}
