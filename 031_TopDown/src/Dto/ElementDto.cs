/*
 * Snapshots an element as an Element row. Wrap evaluates both masses once, and GetMass then
 * returns the stored values.
 */
using SQLite;
using TopDownProteomics.Chemistry;

namespace TopDown.Dto;

[Serializable, Table("Element")]
internal class ElementDto : IElement {
    public static ElementDto Wrap(IElement element) {
        return new ElementDto {
            MonoisotopicMass = element.GetMass(MassType.Monoisotopic),
            AverageMass = element.GetMass(MassType.Average),
            AtomicNumber = element.AtomicNumber,
            Name = element.Name,
            Symbol = element.Symbol,
        };
    }

    // masses (stored as columns, so an element read back keeps them)
    public double MonoisotopicMass { get; set; }
    public double AverageMass { get; set; }

    // other
    public int AtomicNumber { get; set; }
    public string Name { get; set; } = null!;
    public string Symbol { get; set; } = null!;

    /// <summary>
    /// Not a column, and Wrap leaves it null. It must be assigned before IElement.Isotopes is read,
    /// because AsReadOnly on a null list throws NullReferenceException.
    /// </summary>
    [Ignore]
    public List<IIsotope> Isotopes { get; set; } = null!;

    IReadOnlyCollection<IIsotope> IElement.Isotopes => Isotopes.AsReadOnly();

    public double GetMass(MassType massType) {
        // Any mass type other than Monoisotopic returns the average mass.
        return massType is MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
    }

    /// <summary>
    /// A non-element object becomes null before it reaches the typed overload.
    /// </summary>
    public int CompareTo(object? obj) {
        return CompareTo(obj as IElement);
    }

    /// <summary>
    /// Ordinal comparison by symbol. For example, "C" before "H" gives a negative result. A null
    /// other compares as a null string, so a non-null symbol sorts after it.
    /// </summary>
    public int CompareTo(IElement? other) {
        return String.CompareOrdinal(Symbol, other?.Symbol);
    }

    public bool Equals(IElement? other) {
        throw new NotSupportedException();
    }
}
