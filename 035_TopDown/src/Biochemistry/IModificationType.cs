namespace TopDown.Biochemistry
{
    /// <summary>
    /// Category a modification belongs to, with the colour used to show it.
    /// </summary>
    public interface IModificationType
    {
        int Id { get; }

        string Name { get; }

        /// <summary>
        /// Hex RGB colour without '#', e.g. "ffa500".
        /// </summary>
        string Color { get; }
    }
}
