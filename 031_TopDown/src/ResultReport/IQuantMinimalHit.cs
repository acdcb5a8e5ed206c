namespace TopDown.ResultReport
{
    /// <summary>
    /// The minimal information a quantitative analysis needs about one proteoform hit of a report
    /// </summary>
    public interface IQuantMinimalHit
    {
        int ProteoformRecordNum { get; }

        double GlobalQValue { get; }

        double RetentionTimeStart { get; }

        double RetentionTimeEnd { get; }

        double RetentionTimeMean { get; }

        string Accession { get; }

        string Description { get; }

        int StartIndex { get; }

        int EndIndex { get; }

        string Sequence { get; }

        string ModificationHashCode { get; }
    }
}
