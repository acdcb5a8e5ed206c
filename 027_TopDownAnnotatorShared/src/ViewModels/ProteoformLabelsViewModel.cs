namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// The labels a proteoform is shown and compared by. UnmodifiableBaseProteoform is the
    /// proteoform's ProForma text: two proteoforms with the same text are the same proteoform.
    /// </summary>
    public class ProteoformLabelsViewModel
    {
        public ProteoformLabelsViewModel(string unmodifiableBaseProteoform)
        {
            UnmodifiableBaseProteoform = unmodifiableBaseProteoform;
        }

        public string UnmodifiableBaseProteoform { get; }
    }
}
