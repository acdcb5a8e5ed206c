namespace TopDown.Domain.Results
{
    /// <summary>
    /// A target read back by key with the number of its fragment spectra counted in the query
    /// </summary>
    public class TargetSummary : Target
    {
        public new int FragmentsCount { get; set; }
    }
}
