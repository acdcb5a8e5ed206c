namespace TopDown.Biochemistry
{
    /// <summary>
    /// A source of modification definitions (e.g. RESID, PSI-MOD, Unimod) with its home page and
    /// the URL format of one modification's page.
    /// </summary>
    public interface IModificationSet
    {
        string Id { get; }

        string Description { get; }

        string HomeUrl { get; }

        string ModificationUrl { get; }
    }
}
