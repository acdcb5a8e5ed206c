namespace TopDown.Biochemistry
{
    /// <summary>
    /// A modification placed at a residue index of a sequence.
    /// </summary>
    public interface IIndexedModification : IModification, IIndexedModificationIdentifier
    {
    }
}
