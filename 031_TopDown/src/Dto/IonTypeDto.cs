/*
 * Stores an ion type as an IonType row. Wrap evaluates both mass shifts once and copies the base
 * and custom formulas. Equality and hashing use only Id, so two rows with the same Id but
 * different shifts or formulas count as equal.
 */
using SQLite;
using TopDown.MassSpectrometry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Dto;

[Serializable, Table("IonType")]
internal class IonTypeDto : IIonType, IEquatable<IIonType> {
    public static IonTypeDto Wrap(IIonType type) {
        return new IonTypeDto {
            Id = type.Id, 
            ShortName = type.ShortName, 
            Terminus = type.Terminus, 
            IonPair = type.IonPair, 
            MonoisotopicShift = type.GetMass(MassType.Monoisotopic), 
            AverageShift = type.GetMass(MassType.Average), 
            BaseAdditionFormula = type.BaseAdditionFormula, 
            BaseSubtractFormula = type.BaseSubtractFormula, 
            CustomAdditionFormula = type.CustomAdditionFormula, 
            CustomSubtractFormula = type.CustomSubtractFormula
        };
    }

    public string Id { get; set; } = null!;
    public string ShortName { get; set; } = null!;
    public Terminus Terminus { get; set; }
    public IonPair IonPair { get; set; }
    public double MonoisotopicShift { get; set; }
    public double AverageShift { get; set; }
    public string BaseAdditionFormula { get; set; } = null!;
    public string BaseSubtractFormula { get; set; } = null!;
    public string? CustomAdditionFormula { get; set; }
    public string? CustomSubtractFormula { get; set; }

    /// <summary>
    /// Any mass type other than Monoisotopic returns the average shift.
    /// </summary>
    public double GetMass(MassType massType) {
        return massType is MassType.Monoisotopic ? MonoisotopicShift : AverageShift;
    }

    /// <summary>
    /// Compares ids only. other must not be null, because it is dereferenced directly.
    /// </summary>
    public bool Equals(IIonType? other) {
        return Id == other!.Id;
    }

    /// <summary>
    /// Null or any non-ion-type object returns false before the typed overload is reached.
    /// </summary>
    public override bool Equals(object? obj) {
        if (obj is not IIonType other)
            return false;
        return Equals(other);
    }

    /// <summary>
    /// The hash comes from Id alone, matching Equals, so instances can key sets and dictionaries.
    /// </summary>
    public override int GetHashCode() {
        return Id.GetHashCode();
    }
}
