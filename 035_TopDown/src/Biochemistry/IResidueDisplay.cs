namespace TopDown.Biochemistry
{
    /// <summary>
    /// What is needed to show a residue: its one-letter symbol.
    /// </summary>
    public interface IResidueDisplay
    {
        char Symbol { get; }
    }
}
