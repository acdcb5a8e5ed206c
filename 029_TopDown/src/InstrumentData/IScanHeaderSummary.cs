namespace TopDown.InstrumentData
{
    /// <summary>
    /// What a spectrum keeps of each scan it was made from
    /// </summary>
    public interface IScanHeaderSummary
    {
        int Id { get; set; }

        int ScanIndex { get; set; }

        double RetentionTime { get; set; }

        DetectionType DetectionType { get; set; }

        int Level { get; set; }

        double FragmentationMz { get; set; }

        double? FragmentationMzLowerOffset { get; set; }

        double? FragmentationMzUpperOffset { get; set; }

        string FragmentationMethodId { get; set; }

        double FragmentationEnergy { get; set; }

        double? FragmentationReactionTime { get; set; }
    }
}
