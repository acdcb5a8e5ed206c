// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TopDownProteomics.Chemistry
{
    /// <summary>
    /// Element counts with their masses. Elements are those of the element provider the caller
    /// hands in; counts of the same element are merged and zero counts dropped. Immutable: Add,
    /// Subtract and Multiply return new formulas.
    /// </summary>
    public class ChemicalFormula : IChemicalFormula
    {
        private readonly EntityCardinality<IElement>[] _elements;

        public ChemicalFormula(IEnumerable<EntityCardinality<IElement>> elements)
        {
            _elements = Merge(elements);
        }

        /// <summary>The formula with no atoms (mass 0).</summary>
        public static ChemicalFormula Empty { get; } = new ChemicalFormula(Array.Empty<EntityCardinality<IElement>>());

        /// <summary>H2O from the given elements.</summary>
        public static ChemicalFormula Water(IElementProvider elementProvider)
        {
            return new ChemicalFormula(new[]
            {
                new EntityCardinality<IElement>(elementProvider.GetElement("H"), 2),
                new EntityCardinality<IElement>(elementProvider.GetElement("O"), 1),
            });
        }

        /// <summary>
        /// Parses formulas such as "C2H3NO", "H-1", "C 2 H 4" or with a fixed isotope "[13C2]H4" /
        /// "13C2". A symbol is an upper-case letter followed by lower-case letters; a count is an
        /// optional sign and digits (none means 1). Unknown symbols or stray characters throw.
        /// </summary>
        public static ChemicalFormula ParseString(ReadOnlySpan<char> formula, IElementProvider elementProvider)
        {
            if (elementProvider == null)
                throw new ArgumentNullException(nameof(elementProvider));

            var counts = new List<EntityCardinality<IElement>>();
            int i = 0;
            while (i < formula.Length)
            {
                char c = formula[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }

                bool bracket = false;
                if (c == '[') { bracket = true; i++; SkipSpace(formula, ref i); }

                int? isotope = null;
                int start = i;
                while (i < formula.Length && char.IsDigit(formula[i])) i++;
                if (i > start)
                    isotope = int.Parse(formula.Slice(start, i - start), NumberStyles.None, CultureInfo.InvariantCulture);

                if (i >= formula.Length || !char.IsUpper(formula[i]))
                    throw new FormatException($"Invalid chemical formula '{formula.ToString()}' at position {i}.");

                start = i++;
                while (i < formula.Length && char.IsLower(formula[i])) i++;
                var symbol = formula.Slice(start, i - start);

                SkipSpace(formula, ref i);
                int count = ReadCount(formula, ref i);

                if (bracket)
                {
                    SkipSpace(formula, ref i);
                    if (i >= formula.Length || formula[i] != ']')
                        throw new FormatException($"Missing ']' in chemical formula '{formula.ToString()}'.");
                    i++;
                    SkipSpace(formula, ref i);
                    // "[13C]2" puts the count behind the bracket.
                    if (i < formula.Length && (char.IsDigit(formula[i]) || formula[i] == '-' || formula[i] == '+'))
                        count *= ReadCount(formula, ref i);
                }

                IElement element = elementProvider.GetElement(symbol, isotope)
                    ?? throw new FormatException($"Unknown element '{symbol.ToString()}' in chemical formula '{formula.ToString()}'.");
                counts.Add(new EntityCardinality<IElement>(element, count));
            }

            return new ChemicalFormula(counts);
        }

        private static void SkipSpace(ReadOnlySpan<char> s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static int ReadCount(ReadOnlySpan<char> s, ref int i)
        {
            int sign = 1;
            if (i < s.Length && (s[i] == '-' || s[i] == '+'))
            {
                sign = s[i] == '-' ? -1 : 1;
                i++;
            }
            int start = i;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            if (i == start)
            {
                if (sign < 0 && start > 0)
                    return -1; // "H-" reads as minus one
                return 1;
            }
            return sign * int.Parse(s.Slice(start, i - start), NumberStyles.None, CultureInfo.InvariantCulture);
        }

        private static EntityCardinality<IElement>[] Merge(IEnumerable<EntityCardinality<IElement>> elements)
        {
            var order = new List<IElement>();
            // Elements are told apart by number, symbol and masses, not by their own Equals (which
            // some callers' element rows do not support).
            var totals = new Dictionary<IElement, int>(ElementKeyComparer.Instance);
            foreach (var e in elements)
            {
                if (e.Entity == null)
                    throw new ArgumentException("A chemical formula cannot hold a null element.");
                if (totals.TryGetValue(e.Entity, out int n))
                    totals[e.Entity] = n + e.Count;
                else
                {
                    totals[e.Entity] = e.Count;
                    order.Add(e.Entity);
                }
            }
            return order.Where(x => totals[x] != 0)
                .Select(x => new EntityCardinality<IElement>(x, totals[x]))
                .ToArray();
        }

        private sealed class ElementKeyComparer : IEqualityComparer<IElement>
        {
            public static readonly ElementKeyComparer Instance = new ElementKeyComparer();

            public bool Equals(IElement? x, IElement? y) =>
                ReferenceEquals(x, y) || (x != null && y != null && x.AtomicNumber == y.AtomicNumber && x.Symbol == y.Symbol
                    && x.GetMass(MassType.Monoisotopic) == y.GetMass(MassType.Monoisotopic)
                    && x.GetMass(MassType.Average) == y.GetMass(MassType.Average));

            public int GetHashCode(IElement obj) => HashCode.Combine(obj.AtomicNumber, obj.Symbol);
        }

        public IReadOnlyCollection<EntityCardinality<IElement>> GetElements() => _elements;

        /// <summary>Monoisotopic mass.</summary>
        public double GetMass() => GetMass(MassType.Monoisotopic);

        public double GetMass(MassType massType)
        {
            double mass = 0;
            foreach (var e in _elements)
                mass += e.Entity.GetMass(massType) * e.Count;
            return mass;
        }

        public ChemicalFormula Add(IChemicalFormula other)
        {
            if (other == null)
                return this;
            return new ChemicalFormula(_elements.Concat(other.GetElements()));
        }

        public ChemicalFormula Subtract(IChemicalFormula other)
        {
            if (other == null)
                return this;
            return new ChemicalFormula(_elements.Concat(other.GetElements()
                .Select(x => new EntityCardinality<IElement>(x.Entity, -x.Count))));
        }

        public ChemicalFormula Multiply(int multiplier)
        {
            return new ChemicalFormula(_elements.Select(x => new EntityCardinality<IElement>(x.Entity, x.Count * multiplier)));
        }

        public bool Equals(IChemicalFormula? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            var mine = Canonical(this);
            var theirs = Canonical(other);
            return mine.SequenceEqual(theirs);
        }

        private static List<(string, int, double, int)> Canonical(IChemicalFormula formula)
        {
            return formula.GetElements()
                .Where(x => x.Count != 0)
                .Select(x => (x.Entity.Symbol, x.Entity.AtomicNumber, x.Entity.GetMass(MassType.Monoisotopic), x.Count))
                .OrderBy(x => x.Symbol, StringComparer.Ordinal).ThenBy(x => x.Item3)
                .ToList();
        }

        public override bool Equals(object? obj) => obj is IChemicalFormula f && Equals(f);

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var x in Canonical(this))
                hash = unchecked(hash * 31 + HashCode.Combine(x.Item1, x.Item4));
            return hash;
        }

        public override string ToString() => this.GetChemicalFormulaString();
    }
}
