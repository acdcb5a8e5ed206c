namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// The tabs of the Proteins page's information area, in their order.
    /// </summary>
    public enum InformationTabs
    {
        HitExplorer,
        UniProtText,
        UniProtXml
    }
}
