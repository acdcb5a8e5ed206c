namespace TopDown.Biochemistry
{
    /// <summary>
    /// Identifies a <see cref="IModification"/>.
    /// </summary>
    public interface IModificationIdentifier
    {
        /// <summary>Gets the modification set id property.</summary>
        string ModificationSetId { get; }

        /// <summary>Gets the integer identifier for this instance.</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1720:Gebruik geen typenamen van variabelen", Justification = "Handled for compatibility")]
        int ModificationId { get; }

        /// <summary>Attempts to retrieve the associated <see cref="IModification"/>.</summary>
        /// <param name="modification">The resulting <see cref="IModification"/> associated with the current instance.</param>
        /// <returns>True if the operation was successful, otherwise false.</returns>
        bool TryGetModification(out IModification modification);
    }
}
