namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// A fragmentation method by id (e.g. "HCD"), with its description and PSI-MS term.
    /// </summary>
    public interface IFragmentationMethod
    {
        string Id { get; }

        string Description { get; }

        string PsiControlledVocabulary { get; }
    }
}
