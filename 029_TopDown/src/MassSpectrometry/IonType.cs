/*
 * Describes a fragment ion type by its id, short name, ion pair, terminus, fixed mass shifts and
 * the formulas that make up its shift. Instances come from JSON deserialization, from the private
 * constructor used by NHibernate, or from copying another IIonType. Equality, ordering and hashing
 * all rest on Id alone, so two ion types with the same Id count as equal whatever their masses or
 * formulas.
 */
using System;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using System.Text.Json.Serialization;

namespace TopDown.MassSpectrometry
{
    [Serializable]
    public class IonType : IIonType
    {
        /// <summary>
        /// The deserializer binds to this constructor, so parameter names must keep matching the
        /// property names.
        /// </summary>
        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        private IonType()
        {
        }

        [JsonConstructor]
        public IonType(string id, string shortName, IonPair ionPair, Terminus terminus, double monoisotopicShift,
            double averageShift, string baseAdditionFormula, string baseSubtractFormula, string? customAdditionFormula = null,
            string? customSubtractFormula = null)
        {
            Id = id;
            ShortName = shortName;
            IonPair = ionPair;
            Terminus = terminus;
            MonoisotopicShift = monoisotopicShift;
            AverageShift = averageShift;
            BaseAdditionFormula = baseAdditionFormula;
            BaseSubtractFormula = baseSubtractFormula;
            CustomAdditionFormula = customAdditionFormula;
            CustomSubtractFormula = customSubtractFormula;
        }

        /// <summary>
        /// Reads the shifts through GetMass rather than stored fields, so the masses of any
        /// IIonType implementation are captured; the formula strings and other values are taken as
        /// they are.
        /// </summary>
        public IonType(IIonType ionType)
        {
            Id = ionType.Id;
            ShortName = ionType.ShortName;
            IonPair = ionType.IonPair;
            Terminus = ionType.Terminus;
            MonoisotopicShift = ionType.GetMass(MassType.Monoisotopic);
            AverageShift = ionType.GetMass(MassType.Average);
            BaseAdditionFormula = ionType.BaseAdditionFormula;
            BaseSubtractFormula = ionType.BaseSubtractFormula;
            CustomAdditionFormula = ionType.CustomAdditionFormula;
            CustomSubtractFormula = ionType.CustomSubtractFormula;
        }

        public string Id { get; private set; }
        public string ShortName { get; }
        public IonPair IonPair { get; }
        public Terminus Terminus { get; }
        public double MonoisotopicShift { get; }
        public double AverageShift { get; }
        public string BaseAdditionFormula { get; }
        public string BaseSubtractFormula { get; }
        public string? CustomAdditionFormula { get; }
        public string? CustomSubtractFormula { get; }

        /// <summary>
        /// Implementation of CompareTo to sort an array of IIonType.
        /// </summary>
        public int CompareTo(IIonType? other)
        {
            // Compares Id ordinally. A null other is treated as having a null Id, and
            // String.Compare orders null before any non-null string.
            return String.Compare(Id, other?.Id, StringComparison.Ordinal);
        }

        public double GetMass(MassType massType)
        {
            // Any mass type other than Monoisotopic returns the average shift.
            if (massType == MassType.Monoisotopic)
                return MonoisotopicShift;
            return AverageShift;
        }

        public bool Equals(IIonType? other)
        {
            return Id == other?.Id;
        }
        public override bool Equals(object? obj)
        {
            // Accepts any IIonType, not only IonType, and then compares by Id.
            if (obj is not IIonType ionType)
                return false;
            return Equals(ionType);
        }
        public override int GetHashCode()
        {
            // Hashes only Id, which matches Equals, so equal ion types fall in the same hash
            // bucket.
            return Id.GetHashCode();
        }
    }
}
