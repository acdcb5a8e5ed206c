/*
 * Holds an element as plain stored values so that System.Text.Json can write and read it. One
 * constructor copies an existing IElement, reading both masses through GetMass and wrapping each
 * isotope in an IsotopeForJson. The [JsonConstructor] one rebuilds the element from the stored
 * fields. After that, GetMass only picks a stored value, while equality, hashing and ordering let
 * the object stand in for any IElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using TopDownProteomics.Chemistry;

namespace TopDown
{
    /// <summary>
    /// An element in the form the core-information JSON stores it: its masses are stored values,
    /// its isotopes a plain array.
    /// </summary>
    public class ElementForJson : IElement
    {
        // Public Properties To Be Serialized:
        public int AtomicNumber { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public double MonoisotopicMass { get; set; }
        public double AverageMass { get; set; }
        public IsotopeForJson[] IsotopesForJson { get; set; }

        /// <summary>
        /// Isotopes is left out of the JSON because the same data is written as IsotopesForJson.
        /// The array itself serves as the read-only collection.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyCollection<IIsotope> Isotopes => IsotopesForJson;

        /// <summary>
        /// For convert to Json
        /// </summary>
        public ElementForJson(IElement element)
        {
            AtomicNumber = element.AtomicNumber;
            Name = element.Name;
            Symbol = element.Symbol;
            MonoisotopicMass = element.GetMass(MassType.Monoisotopic);
            AverageMass = element.GetMass(MassType.Average);
            IsotopesForJson = element.Isotopes.Select(x => new IsotopeForJson(x)).ToArray();
        }

        /// <summary>
        /// For convert from Json
        /// </summary>
        [JsonConstructor]
        public ElementForJson(int atomicNumber, string name, string symbol, double monoisotopicMass, double averageMass, IsotopeForJson[] isotopesForJson)
        {
            AtomicNumber = atomicNumber;
            Name = name;
            Symbol = symbol;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            // If the JSON has no isotope array, an empty array is used instead, so Isotopes is not
            // null after this constructor.
            IsotopesForJson = isotopesForJson ?? [];
        }

        public double GetMass(MassType massType)
        {
            // Any MassType other than Monoisotopic returns the stored average mass.
            return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
        }

        public bool Equals(IElement other)
        {
            if (other is null)
            {
                return false;
            }

            // Both masses are compared as exact doubles. Two elements with the same number and
            // symbol but masses that differ in the last digit are unequal.
            return AtomicNumber == other.AtomicNumber && Symbol == other.Symbol
                && GetMass(MassType.Monoisotopic) == other.GetMass(MassType.Monoisotopic)
                && GetMass(MassType.Average) == other.GetMass(MassType.Average);
        }

        public override bool Equals(object obj) => obj is IElement element && Equals(element);

        /// <summary>
        /// Only the number and the symbol are hashed, and Equals also requires both to match, so
        /// equal elements always share a hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(AtomicNumber, Symbol);

        public int CompareTo(IElement other)
        {
            // Elements are ordered by symbol using ordinal comparison, so "C" comes before "H",
            // which comes before "N". Any element counts as greater than null.
            return other is null ? 1 : string.CompareOrdinal(Symbol, other.Symbol);
        }

        /// <summary>
        /// An object that is not an IElement becomes null through the as cast, so this element
        /// compares as greater than it.
        /// </summary>
        public int CompareTo(object obj) => CompareTo(obj as IElement);

        public override string ToString() => Symbol;
    }
}
