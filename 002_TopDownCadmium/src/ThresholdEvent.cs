using TopDown.Cadmium.Transients;

namespace TopDown.Cadmium
{

    /// <summary>
    /// Why an ion was kept or removed; the numbers are explicit so stored values keep their
    /// meaning.
    /// </summary>
    public enum ThresholdEvent
    {
        /// <summary>
        /// An ion was created (usually read out of a file).
        /// </summary>
        [Threshold(Name = "Ion Created", Description = "An ion was created (usually read out of a file).")]
        IonCreated = 0,

        /// <summary>
        /// An ion was filtered out because no matching peak was found in the centroid label data within tolerance.
        /// </summary>
        [Threshold(Name = "Raw Peak Filter", Description = "An ion was filtered out because no matching peak was found in the centroid label data within tolerance.")]
        RawPeakFilter = 1,

        /// <summary>
        /// An ion was filtered out due to its m/z value.
        /// </summary>
        [Threshold(Name = "m/z Filter", Description = "An ion was filtered out due to its m/z value.")]
        MzFilter = 2,

        /// <summary>
        /// An ion was filtered out because its whole scan was filtered.
        /// </summary>
        [Threshold(Name = "Scan Filter", Description = "An ion was filtered out because its whole scan was filtered.")]
        ScanFilter = 3,

        /// <summary>
        /// An ion was filtered because the Heavyside suppression failed.
        /// </summary>
        [Threshold(Name = "Heavy Side Suppress Failed", Description = "An ion was filtered because the Heavyside suppression failed.", Parameter = "Transient Processor: HeavySideSuppress")]
        HeavySideSuppressFailed = 4,

        /// <summary>
        /// An ion was filtered because the shape classifier deem it a decay product.
        /// </summary>
        [Threshold(Name = "Classifier Decay Product", Description = "An ion was filtered because the shape classifier deem it a decay product.")]
        ClassifierDecayProduct = 5,

        /// <summary>
        /// An ion was filtered because the shape classifier thinks it is an unknown shape.
        /// </summary>
        [Threshold(Name = "Classifier Unknown Shape", Description = "An ion was filtered because the shape classifier thinks it is an unknown shape.")]
        ClassifierUnknownShape = 6,

        /// <summary>
        /// An ion was filtered because its duration was not long enough.
        /// </summary>
        [Threshold(Name = "Failed Minimum Duration", Description = "An ion was filtered because its duration was not long enough.", Parameter = "Transient Processor: DurationThreshold")]
        FailedMinimumDuration = 7,

        /// <summary>
        /// An ion was filtered because its r² value was too low.
        /// </summary>
        [Threshold(Name = "Failed r² Cutoff", Description = "An ion was filtered because its r² value was too low.", Parameter = "Transient Processor: RSquaredThreshold")]
        FailedRSquaredCutoff = 8,

        /// <summary>
        /// An ion was filtered because its segment s/n was too low.
        /// </summary>
        [Threshold(Name = "Failed Segment Signal To Noise Cutoff", Description = "An ion was filtered because its segment s/n was too low.", Parameter = "Transient Processor: SignalToNoiseThreshold")]
        FailedSegmentSignalToNoiseCutoff = 9,

        /// <summary>
        /// An ion was filtered because its correction width was invalid during heavy side shift correction.
        /// </summary>
        [Threshold(Name = "Failed Correction Width", Description = "An ion was filtered because its correction width was invalid during heavy side shift correction.")]
        FailedCorrectionWidthCheck = 10,

        /// <summary>
        /// An ion was filtered because it was deemed to be a known transition with another segment (e.g. 1 to 2 or 2 to 3).
        /// </summary>
        [Threshold(Name = "Removed Possible Transition", Description = "An ion was filtered because it was deemed to be a known transition with another segment (e.g. 1 to 2 or 2 to 3).")]
        RemovedPossibleTransition = 11,

        /// <summary>
        /// An ion was filtered because its time of birth was too late.
        /// </summary>
        [Threshold(Name = "Failed Maximum Time Of Birth", Description = "An ion was filtered because its time of birth was too late.", Parameter = "Transient Processor: MaximumTimeOfBirth")]
        FailedMaximumTimeOfBirth = 12,

        /// <summary>
        /// An ion was filtered because its time of death was too early.
        /// </summary>
        [Threshold(Name = "Failed Minimum Time Of Death", Description = "An ion was filtered because its time of death was too early.", Parameter = "Transient Processor: MinimumTimeOfDeath")]
        FailedMinimumTimeOfDeath = 13,

        /// <summary>
        /// An ion was filtered because its slope was to low (or negative).
        /// </summary>
        [Threshold(Name = "Failed Minimum Slope", Description = "An ion was filtered because its slope was to low (or negative).", Parameter = "Transient Processor: SlopeThreshold")]
        FailedMinimumSlope = 14,

        /// <summary>
        /// An ion was filtered because it was deemed to be redundant during frequency correction calculation.
        /// </summary>
        [Threshold(Name = "Removed Redundant Signal", Description = "An ion was filtered because it was deemed to be redundant during frequency correction calculation.", Parameter = "Transient Processor: FcFilterShoulderPeaks")]
        RemovedPossibleFcShoulder = 15,

        /// <summary>
        /// An ion was filtered because its charge was too low to be charge assigned.
        /// </summary>
        [Threshold(Name = "Failed Minimum Charge", Description = "An ion was filtered because its charge was too low to be charge assigned.", Parameter = "Voting: MinCharge")]
        FailedMinimumCharge = 16,

        /// <summary>
        /// An ion was filtered because it was part of a bin that didn't have enough ions.
        /// </summary>
        [Threshold(Name = "Failed Minimum Ions In Bin", Description = "An ion was filtered because it was part of a bin that didn't have enough ions.", Parameter = "Voting: MinIonsInBin")]
        FailedMinimumIonsInBin = 17,

        /// <summary>
        /// An ion was filtered because it was likely double the charge it should have been.
        /// </summary>
        [Threshold(Name = "Removed Possible Double Ion", Description = "An ion was filtered because it was likely double the charge it should have been.")]
        RemovedAsPossibleDoubleIon = 18,

        /// <summary>
        /// An ion was filtered because its probability score during voting was too low.
        /// </summary>
        [Threshold(Name = "Failed Voting Probability Cutoff", Description = "An ion was filtered because its probability score during voting was too low.", Parameter = "Voting: ProbabilityCutoff")]
        FailedVotingProbabilityCutoff = 19,

        /// <summary>
        /// An ion was filtered because there were not enough ions in its charge assigning batch.
        /// </summary>
        [Threshold(Name = "Not Enough Ions In Batch", Description = "An ion was filtered because there were not enough ions in its charge assigning batch.", Parameter = "Central Limit: NumberOfAveragedIons")]
        NotEnoughIonsInBatch = 20,

        /// <summary>
        /// An ion was filtered because its slope was an outlier among its charge assigning batch.
        /// </summary>
        [Threshold(Name = "Removed Slope Outlier", Description = "An ion was filtered because its slope was an outlier among its charge assigning batch.")]
        RemovedAsSlopeOutlier = 21,

        /// <summary>
        /// An ion was filtered because its failed the neighbor threshold.
        /// </summary>
        [Threshold(Name = "Failed Neighbor Threshold", Description = "An ion was filtered because its failed the neighbor threshold.")]
        FailedNeighborThreshold = 22,

        /// <summary>
        /// An ion was filtered by an unknown threshold. The threshold is likely unknown because the .dmt was created by a
        /// newer version of STORIboard.
        /// </summary>
        [Threshold(Name = "Unknown Threshold", Description = "An ion was filtered by an unknown threshold. The threshold is likely unknown because the .dmt was created by a newer version of STORIboard.")]
        Unknown = 98,

        /// <summary>
        /// An ion was successfully given a charge.
        /// </summary>
        [Threshold(Name = "Charge Assigned", Description = "An ion was successfully given a charge.")]
        ChargeAssigned = 99
    }

}
