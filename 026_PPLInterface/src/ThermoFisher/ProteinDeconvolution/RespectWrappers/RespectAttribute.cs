using System;
using System.Collections.Generic;
using System.Linq;


using PPL_Interface;


namespace ThermoFisher.ProteinDeconvolution.RespectWrappers
{
    /// <summary>
    /// Processing settings with their default values; they are passed to the wrapper calls.
    /// </summary>
    public class RespectAttribute
    {
        // private fields, all default values are (I hope) shipped defaults

        private double dLowMZ;                              // low m/z of the observable charge envelope
        private double dHighMZ;                             // high m/z of the observable charge envelope
        private double dLowMassOut;                         // low mass limit of the deconvolution
        private double dHighMassOut;                        // ditto upper end
        private int nACLow;                                 // assumed number of adducts on low mass end
        private int nACHigh;                                // ditto high mass end
        private int minZ;                                   // min charge for resolving peaks
        private int maxZ;                                   // max charge 
        private double dMadduct;                            // mass of adduct ion that is subtracted (set to proton mass for positive ions, -proton mass for negative ions)
        private int nPeakWidth;                             // peak wdith (bins) for background correction
        private int nFeatureWidth;                          // feature width (bins) ditto
        private double dBaselineFit;                        // fit parameter for background correction
        private double dTargetMass;                         // mass of target peak model           
        private double dResolutionAt400;                    // resolution at m/z 400
        private double dTargetMz;                           // target m/z for the generated peak mode
        private double dTargetPeakShapeL;                   // target shape parameter for ions with m/z < dTargetMz
        private double dTargetPeakShapeR;                   // target shape parameter for ions with m/z > dTargetMz
        private double dTargetPeakWidthL;                   // target peak widths as fractions of FWHM, left, and ...
        private double dTargetPeakWidthR;                   // ... right from the peak maximum
        private int nPeakModels;                            // number of peak models
        private bool doGeneratePeakModel;                   // model is generated if this is true, otherwise the model must be supplied
        /// <summary>
        /// Each model region is a pair of entries at the same index in this list and in
        /// ldModelRegionMaxMz.
        /// </summary>
        private List<double> ldModelRegionMinMz;            // min mz for model generation - length must be the same as nPeakModels
        private List<double> ldModelRegionMaxMz;            // max mz for model generation - length must be the same as nPeakModels
        private int nPeakSignificance;                      // peak picking parameter, see ReSpect user guide
        private int iConfidencePercent;                     // confidence level expressed as a percentage, see ReSpect user guide
        private bool useRelativeIntensities;                // false if you want to work with peak areas, true if you plan to use dFPWRLimit
        private int nIterations;                            // number of Deconvolution passes: 1 -> 4
        private double dMassTolerance;                      // matching tolerance used in charge deconvolve, value - Daltons or ppm
        private bool isPpmTolerance;                        // isTPM is true if dMassTolerance is in ppm, false if it is in Daltons
        private bool doNoiseCompensation;
        // public accessors
        public double LowMZ
        {
            get { return dLowMZ; }
            set { dLowMZ = value; }
        }
        public double HighMZ
        {
            get { return dHighMZ; }
            set { dHighMZ = value; }
        }
        public double LowMassOut
        {
            get { return dLowMassOut; }
            set { dLowMassOut = value; }
        }
        public double HighMassOut
        {
            get { return dHighMassOut; }
            set { dHighMassOut = value; }
        }
        public int NACLow  // number of adducts low mass end
        {
            get { return nACLow; }
            set { nACLow = value; }
        }
        public int NACHigh  // number of adducts high mass end
        {
            get { return nACHigh; }
            set { nACHigh = value; }
        }
        public int MinZ // lowest charge state to resolve: this role override LowMZ
        {
            get { return minZ; }
            set { minZ = value; }
        }
        public int MaxZ
        {
            get { return maxZ; }
            set { maxZ = value; }
        }
        public double Madduct // negative value for negative ions
        {
            get { return dMadduct; }
            set { dMadduct = value; }
        }
        /// <summary>
        /// A zero adduct mass counts as negative here.
        /// </summary>
        public bool IsPositive
        {
            get { return this.dMadduct > 0; }
        }
        public int PeakWidth
        {
            get { return nPeakWidth; }
            set { nPeakWidth = value; }
        }
        public int FeatureWidth
        {
            get { return nFeatureWidth; }
            set { nFeatureWidth = value; }
        }
        public double BaselineFit
        {
            get { return dBaselineFit; }
            set { dBaselineFit = value; }
        }

        public bool DoGeneratePeakModel
        {
            get { return doGeneratePeakModel; }
            set { doGeneratePeakModel = value; }
        }

        public double TargetMass
        {
            get { return dTargetMass; }
            set { dTargetMass = value; }
        }
        public double TargetMZ
        { 
            get {return dTargetMz;}
            set { dTargetMz = value; }
        }

        public double ResolutionAt400
        {
            get { return dResolutionAt400; }
            set { dResolutionAt400 = value; }
        }
        public double TargetPeakShapeL
        {
            get { return dTargetPeakShapeL; }
            set { dTargetPeakShapeL = value; }
        }
        public double TargetPeakShapeR
        {
            get { return dTargetPeakShapeR; }
            set { dTargetPeakShapeR = value; }
        }
        public double TargetPeakWidthL
        {
            get { return dTargetPeakWidthL; }
            set { dTargetPeakWidthL = value; }
        }
        public double TargetPeakWidthR
        {
            get { return dTargetPeakWidthR; }
            set { dTargetPeakWidthR = value; }
        }
        public int NPeakModels
        {
            get { return nPeakModels; }
            set { nPeakModels = value; }
        }
        public List<double> ModelRegionMinMz
        {
            get { return ldModelRegionMinMz; }
            set { ldModelRegionMinMz = value; }
        }
        public List<double> ModelRegionMaxMz
        {
            get { return ldModelRegionMaxMz; }
            set { ldModelRegionMaxMz = value; }
        }

        public int PeakSignificance
        {
            get { return nPeakSignificance; }
            set { nPeakSignificance = value; }
        }
        public int ConfidencePercent
        {
            get { return iConfidencePercent; }
            set { iConfidencePercent = value; }
        }
        public bool UseRelativeIntensities
        {
            get { return useRelativeIntensities; }
            set { useRelativeIntensities = value; }
        }
        public int Iterations
        {
            get { return nIterations; }
            set { nIterations = value; }
        }

        public double MassTolerance
        {
            get { return dMassTolerance; }
            set { dMassTolerance = value; }
        }
        public bool IsPpmTolerance
        {
            get { return isPpmTolerance; }
            set { isPpmTolerance = value; }
        }

        public bool DoNoiseCompensation
        {
            get { return doNoiseCompensation; }
            set { doNoiseCompensation = value; }
        }

        /// <summary>
        /// Maps a percentage to a rejection level: below 50 none, 50-59 50%, 60-89 68%, 90-96 95%,
        /// 97 and up 99%. The default 95 gives REJ_95PCT.
        /// </summary>
        public PPL_CONF_LEVEL ConfidenceLevel
        {
            get
            {
                if (this.ConfidencePercent < 50)
                    return PPL_CONF_LEVEL.REJ_NONE;
                if (this.ConfidencePercent < 60)
                    return PPL_CONF_LEVEL.REJ_50PCT;
                if (this.ConfidencePercent < 90)
                    return PPL_CONF_LEVEL.REJ_68PCT;
                if (this.ConfidencePercent < 97)
                    return PPL_CONF_LEVEL.REJ_95PCT;
                return PPL_CONF_LEVEL.REJ_99PCT;
            }
        }

        // constructor
        public RespectAttribute()
        {
            dLowMZ = 300;
            dHighMZ = 2000;
            dLowMassOut = 900;
            dHighMassOut = 100000;
            minZ = 1;
            maxZ = 50;
            // Positive by default, so IsPositive is true until Madduct is set below zero.
            dMadduct = 1.007825;
            // Zero widths are sent unchanged to baseline correction.
            nPeakWidth = 0;
            nFeatureWidth = 0;
            dBaselineFit = 1.0;
            dTargetMass = 50000;
            dTargetMz = 2000;
            dResolutionAt400 = 100000;
            dTargetPeakShapeL = 2.0;
            dTargetPeakShapeR = 2.0;
            dTargetPeakWidthL = 1.7422; // 1.7422 is for FWHM
            dTargetPeakWidthR = 1.7422;
            nPeakModels = 1;
            doGeneratePeakModel = true;
            // One region from 0 to 4000 m/z, matching nPeakModels = 1.
            ldModelRegionMinMz = new List<double> { 0.0 };
            ldModelRegionMaxMz = new List<double> { 4000.0 };
            nPeakSignificance = 1;
            iConfidencePercent = 95;
            useRelativeIntensities = false;
            nIterations = 3;
            dMassTolerance = 0.15;
            // isPpmTolerance is left at its default false, so 0.15 is read as Daltons.
            doNoiseCompensation = false;
            nACLow = 3;
            nACHigh = 3;
        }

        // calculate apporimate peak width in mass units
        // this is used for target model generation; I don't know if it's a sufficiently accurate formula; it's fitted 
        // to Orbitrap data; you can supply a model with a peak width of your choice if you want
        public double
        CalculateHalfWidth(double dTargetMZ)
        {

            // Empirical width fit W = 0.0585 * TM^0.5045 -where W is the peak width at 50% of peak height in Da and TM is the target mass
            double dA = 0.0585 * Math.Pow(dTargetMass, 0.5045);

            // T = T400(sqrt((400/W400)*(TM/W)))
            // here T400 is the transient time in seconds at m/z 400, 
            // W400 is the peak width of the spectrum at 400 m/z, and
            // W is the calculated peak width at W

            double dResRatio = dResolutionAt400;
            double dMassRatio = 1;
            // A zero or negative m/z keeps the ratios at their fallback values, and then T becomes
            // 0 / R400.
            if (dTargetMZ > 0)
            {
                dResRatio = dResolutionAt400 / Math.Sqrt(dTargetMZ / 400.0);
                dMassRatio = dTargetMass / dTargetMZ;
            }

            double dTtarget = 1;
            // Checks R400 but divides by dResRatio; those are equal only when dTargetMZ ≤ 0.
            if (dResolutionAt400 > 0)
                dTtarget = dTargetMZ / dResRatio;

            double dMassWidth = 1;
            if (dMassRatio > 0)
                dMassWidth = 1.0 * dTtarget + dA / dMassRatio;
            // 0.7 is an unexplained scale applied before the width is halved.
            dMassWidth = 0.7 * dMassWidth;
            return dMassWidth / 2.0;
        }
    }
}
