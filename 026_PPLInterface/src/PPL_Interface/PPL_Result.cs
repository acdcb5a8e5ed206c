using System.Linq;

namespace PPL_Interface
{
    /// <summary>
    /// results from the ReSpect library
    /// </summary>
    public enum PPL_Result
    {
        /// <summary>
        /// OK
        /// </summary>
        OK = 0,
        /// <summary>
        /// Fail
        /// </summary>
        Fail = 100, 
        /// <summary>
        /// Not Enough Data
        /// </summary>
        NotEnoughData = 200,
        /// <summary>
        /// Heavy Overlapping 
        /// </summary>
        HeavyOverlapping = 300,
        /// <summary>
        /// Bad Peak Shape
        /// </summary>
        BadPeakShape = 400,
        /// <summary>
        /// insufficient memory
        /// </summary>
        InsufficientMemory = 500,
        /// <summary>
        /// Insufficient range
        /// </summary>
        InsufficientRange = 600,
        /// <summary>
        /// Inconsistent Data
        /// </summary>
        InconsistentData = 700,
        /// <summary>
        /// QQ fit error
        /// </summary>
        QQFitError = 800,
        /// <summary>
        /// Baseline fit error
        /// </summary>
        BaselineFitError =900,
        /// <summary>
        /// Model pass error
        /// </summary>
        ModelPassError = 1000,
        /// <summary>
        /// Model pass error, not enough data
        /// </summary>
        ModelPassNotEnoughDataError = 1100,
        /// <summary>
        /// Model pass error, no fit
        /// </summary>
        ModelPassNoFitError = 1200,
        /// <summary>
        /// test rejected
        /// </summary>
        TestRejected = 1300,
        /// <summary>
        /// converged at single point testing
        /// </summary>
        SingleConverged = 1400,
        /// <summary>
        /// No description is given for the values 1500 to 2600; keep the numbers unchanged.
        /// </summary>
        MinimizeTestRejectedSingleConverged = 1500,
        HitParameterConstraint = 1600,
        LessThanThreshold = 1700,
        MinimizationFitError = 1800,
        InsufficientPeakModelling = 1900,
        NotConverge = 2000,
        InconsistentWidth = 2100,
        NotEnoughPeaks = 2200,
        /// <summary>
        /// not enough peaks to evaluate the shape model
        /// </summary>
        NotEnoughPeaksToEvaluateShape = 2300,
        /// <summary>
        /// the peak resolving algorithm did not converge 
        /// don't panic, just pleurate a little
        /// </summary>
        WhiskeyRAlgorithmDidNotConverge = 2400,
        DeconvolutionInsufficientData = 2500,
        TooManyPeaksFound = 2600,
    };
}
