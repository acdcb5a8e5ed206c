// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// The per-peak working of one spectral-distance calculation: for each theoretical isotope
    /// peak, the values that went into the distance, plus totals for the pattern. The per-peak
    /// values are read with Name(index) and written with Name(index, value).
    /// </summary>
    [Serializable]
    public class SdSpectrumDistanceDetails
    {
        private readonly PacketMatchMode[] _matchModes;
        private readonly double[] _theoreticalMass;
        private readonly double[] _weight;
        private readonly int[] _originalDataIndex;
        private readonly double[] _deltaMass;
        private readonly double[] _deltaIntPercent;
        private readonly double[] _distanceFullWeight;
        private readonly int[] _packetMode;
        private readonly double[] _contributionPercent;
        private readonly double[] _distanceMass;
        private readonly double[] _distanceIntensity;
        private readonly double[] _measuredIntAbs;
        private readonly MassIntensityBounds[] _expectationRect;
        private readonly double[] _expectedSn;
        private readonly double[] _ionStatisticalVariation;

        public SdSpectrumDistanceDetails(int numberPackets)
        {
            NumberPackets = numberPackets;
            _matchModes = new PacketMatchMode[numberPackets];
            _theoreticalMass = new double[numberPackets];
            _weight = new double[numberPackets];
            _originalDataIndex = new int[numberPackets];
            _deltaMass = new double[numberPackets];
            _deltaIntPercent = new double[numberPackets];
            _distanceFullWeight = new double[numberPackets];
            _packetMode = new int[numberPackets];
            _contributionPercent = new double[numberPackets];
            _distanceMass = new double[numberPackets];
            _distanceIntensity = new double[numberPackets];
            _measuredIntAbs = new double[numberPackets];
            _expectationRect = new MassIntensityBounds[numberPackets];
            _expectedSn = new double[numberPackets];
            _ionStatisticalVariation = new double[numberPackets];
        }

        public int NumberPackets { get; }

        public double OffsetAmu { get; set; }

        public double PatternDistance { get; set; }

        public double ThresholdTheoryPercent { get; set; }

        public double NormFactorMeasured { get; set; }

        public double NormFactorTheory { get; set; }

        public int MatchedWithNoPenalty { get; set; }

        public PacketMatchMode PacketMatchMode(int index) => _matchModes[index];
        public void PacketMatchMode(int index, PacketMatchMode value) => _matchModes[index] = value;

        public double TheoreticalMass(int index) => _theoreticalMass[index];
        public void TheoreticalMass(int index, double value) => _theoreticalMass[index] = value;

        public double Weight(int index) => _weight[index];
        public void Weight(int index, double value) => _weight[index] = value;

        public int OriginalDataIndex(int index) => _originalDataIndex[index];
        public void OriginalDataIndex(int index, int value) => _originalDataIndex[index] = value;

        public double DeltaMass(int index) => _deltaMass[index];
        public void DeltaMass(int index, double value) => _deltaMass[index] = value;

        public double DeltaIntPercent(int index) => _deltaIntPercent[index];
        public void DeltaIntPercent(int index, double value) => _deltaIntPercent[index] = value;

        public double DistanceFullWeight(int index) => _distanceFullWeight[index];
        public void DistanceFullWeight(int index, double value) => _distanceFullWeight[index] = value;

        /// <summary>
        /// 0 when the peak matched within its expectation, 1 when it was charged a penalty.
        /// </summary>
        public int PacketMode(int index) => _packetMode[index];
        public void PacketMode(int index, int value) => _packetMode[index] = value;

        public double ContributionPercent(int index) => _contributionPercent[index];
        public void ContributionPercent(int index, double value) => _contributionPercent[index] = value;

        public double DistanceMass(int index) => _distanceMass[index];
        public void DistanceMass(int index, double value) => _distanceMass[index] = value;

        public double DistanceIntensity(int index) => _distanceIntensity[index];
        public void DistanceIntensity(int index, double value) => _distanceIntensity[index] = value;

        public double MeasuredIntAbs(int index) => _measuredIntAbs[index];
        public void MeasuredIntAbs(int index, double value) => _measuredIntAbs[index] = value;

        public MassIntensityBounds ExpectationRect(int index) => _expectationRect[index];
        public void ExpectationRect(int index, MassIntensityBounds value) => _expectationRect[index] = value;

        public double ExpectedSn(int index) => _expectedSn[index];
        public void SetExpectedSn(int index, double value) => _expectedSn[index] = value;

        public double IonStatisticalIntensityVariationAbs(int index) => _ionStatisticalVariation[index];
        public void IonStatisticalIntensityVariationAbs(int index, double value) => _ionStatisticalVariation[index] = value;
    }
}
