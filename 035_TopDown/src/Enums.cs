/*
 * Enumerations shared across the library for detector kinds, scan modes, fragment ion pairs, kinds
 * of spectrum data array, peak representations and chromatogram trace kinds.
 */
namespace TopDown
{
    public enum DetectionType
    {
        /// <summary>
        /// Unknown takes the value 0, which is also the value of a DetectionType field that was
        /// never set.
        /// </summary>
        Unknown,
        FourierTransform,
        TimeOfFlight,
        IonTrap,
        Astral,
        /// <summary>
        /// Any is pinned to 6, so no detector member has the value 5, and the members after Any
        /// take the values 7 through 11.
        /// </summary>
        Any = 6,
        PhotoMultiplier,
        MSID_FC,
        Foil_FC,
        MCP,
        HyperDynode
    }

    public enum ScanMode
    {
        Unknown,
        Full,
        SIM,
        SRM,
        Q1MS,
        Q3MS,
        CRM
    }

    public enum IonPair
    {
        AX,
        BY,
        CZ,
        W
    }

    /// <summary>
    /// Members take their values from zero in declaration order, so inserting a member shifts the
    /// value of every member after it.
    /// </summary>
    public enum DataArrayType
    {
        Mz,
        Intensity,
        Noise,
        Baseline,
        Resolution,
        Score,
        SampledNoiseMz,
        SampledNoiseIntensity,
        SampledNoiseBaseline,
        Time,
        ScanNumber,
        /// <summary>Charge inferred for each centroid's monoisotopic peak.</summary>
        Charge,
        /// <summary>Signal-to-noise ratio of each centroid.</summary>
        SignalToNoise
    }

    public enum PeakDataType
    {
        Profile,
        Centroid,
        Any,
        Unknown
    }

    public enum ChromatogramTraceType
    {
        Unknown,
        MzRange,
        TIC,
        BasePeak,
        Algorithmic,
        UvVis
    }
}
