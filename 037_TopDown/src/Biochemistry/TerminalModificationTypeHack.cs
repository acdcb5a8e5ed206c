namespace TopDown.Biochemistry
{
    /// <summary>
    /// Which terminus a terminal modification sits on.
    /// </summary>
    public enum TerminalModificationTypeHack
    {
        NTerm
    }
}
