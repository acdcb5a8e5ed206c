namespace TopDown.Biochemistry
{
    /// <summary>
    /// Represents a single experimentally-defined modification on a particular type of residue (and terminus).
    /// </summary>
    public interface IModification : IModificationIdentifier, TopDownProteomics.Chemistry.IHasChemicalFormula, IHasName
    {
        /// <summary>Gets the <see cref="IModificationType"/> to which this modification belongs.</summary>
        /// <returns>The <see cref="IModificationType"/> representing the category this modification belongs to.</returns>
        IModificationType ModificationType { get; }

        /// <summary>
        /// Gets the mass of the modification, using the <paramref name="massType"/>
        /// </summary>
        /// <param name="massType">Indicates whether to use the average (<see cref="TopDownProteomics.Chemistry.MassType.Average" />) or monoisotopic (<see cref="TopDownProteomics.Chemistry.MassType.Monoisotopic" />) masses for calculations.</param>
        /// <returns>The modified mass.</returns>
        double GetDeltaMass(TopDownProteomics.Chemistry.MassType massType);

        /// <summary>
        /// A list of zero or more characters representing residues that this modification might be found on.
        /// </summary>
        System.Collections.Generic.ICollection<char> AllowedResidueSymbols { get; }

        /// <summary>Specifies whether the modification must/may be found at the C or N terminus (or both) of an isoform.</summary>
        TopDownProteomics.Biochemistry.ModificationTerminalSpecificity AllowedTermini { get; }
    }
}
