// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.Chemistry
{
    /// <summary>
    /// An element built from its isotopes. The monoisotopic mass is the mass of the most abundant
    /// isotope among the lightest ones (the lightest isotope with real abundance), the average mass is
    /// the abundance-weighted mean.
    /// </summary>
    public class Element : IElement
    {
        private readonly IReadOnlyCollection<IIsotope> _isotopes;
        private readonly double _monoisotopicMass;
        private readonly double _averageMass;

        public Element(int atomicNumber, string symbol, string name, IEnumerable<IIsotope> isotopes)
        {
            AtomicNumber = atomicNumber;
            Symbol = symbol;
            Name = name;
            _isotopes = isotopes.ToList().AsReadOnly();

            var present = _isotopes.Where(i => i.RelativeAbundance > 0).ToList();
            if (present.Count == 0)
                present = _isotopes.ToList();

            if (present.Count > 0)
            {
                _monoisotopicMass = present.OrderBy(i => i.AtomicMass).First().AtomicMass;
                double totalAbundance = present.Sum(i => i.RelativeAbundance);
                _averageMass = totalAbundance > 0
                    ? present.Sum(i => i.AtomicMass * i.RelativeAbundance) / totalAbundance
                    : _monoisotopicMass;
            }
        }

        public int AtomicNumber { get; }
        public string Symbol { get; }
        public string Name { get; }
        public IReadOnlyCollection<IIsotope> Isotopes => _isotopes;

        public double GetMass(MassType massType) => massType == MassType.Monoisotopic ? _monoisotopicMass : _averageMass;

        public bool Equals(IElement? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return AtomicNumber == other.AtomicNumber && Symbol == other.Symbol
                && GetMass(MassType.Monoisotopic) == other.GetMass(MassType.Monoisotopic)
                && GetMass(MassType.Average) == other.GetMass(MassType.Average);
        }

        public override bool Equals(object? obj) => obj is IElement e && Equals(e);

        public override int GetHashCode() => HashCode.Combine(AtomicNumber, Symbol);

        public int CompareTo(IElement? other)
        {
            if (other is null)
                return 1;
            return string.CompareOrdinal(Symbol, other.Symbol);
        }

        public int CompareTo(object? obj) => CompareTo(obj as IElement);

        public override string ToString() => Symbol;
    }
}
