/*
 * Infers masses from the NumberOfPeaks most intense peaks. Each peak is tried at every charge from
 * 1 to MaxCharge, and each peak-charge pair gives one result with a single charge state. Both
 * InferMass overloads copy the data into new arrays first, because InferMassAux sorts its arrays
 * in place by intensity.
 */
using System;
using System.Collections.Generic;
using TopDown.Tools;
using TopDown.Interfaces;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class TopPeakPicker : IAnalysisToInferMass
    {
        /// <summary>
        /// With this constructor, NumberOfPeaks and MaxCharge stay 0, and the loop in InferMassAux
        /// runs no times, so results are empty.
        /// </summary>
        public TopPeakPicker() { }

        public TopPeakPicker(int numberOfPeaks, int maxCharge)
        {
            NumberOfPeaks = numberOfPeaks;
            MaxCharge = maxCharge;
        }

        public int NumberOfPeaks { get; private set; }

        public int MaxCharge { get; private set; }

        public MassType MassType
        {
            // Every result is reported as monoisotopic, whatever charge produced it.
            get { return MassType.Monoisotopic; }
        }

        public PeakDataType PeakDataType
        {
            // The crawler reads or averages centroid data for this aim.
            get { return PeakDataType.Centroid; }
        }

        /// <summary>
        /// Return inferred masses
        /// </summary>
        /// <param name="averagedData"></param>
        /// <returns></returns>
        public ICollection<InferredMass> InferMass(IMzSpectrum averagedData)
        {
            // Copying keeps the spectrum's own arrays from being reordered by the sort in
            // InferMassAux.
            var mz = new double[averagedData.Length];
            averagedData.GetMz().CopyTo(mz, 0);
            var intensity = new double[averagedData.Length];
            averagedData.GetIntensity().CopyTo(intensity, 0);

            return InferMassAux(mz, intensity, averagedData.Length);
        }

        /// <summary>
        /// Return inferred masses using peaks with a range of m/z
        /// </summary>
        /// <param name="averagedData">data</param>
        /// <param name="startMz">start</param>
        /// <param name="endMz">end</param>
        /// <returns></returns>
        public ICollection<InferredMass> InferMass(IMzSpectrum averagedData, double startMz, double endMz)
        {
            // The range is inclusive at both ends.
            var inRangeMzs = new List<double>();
            var inRangeIsts = new List<double>();
            var mz = averagedData.GetMz();
            var intensity = averagedData.GetIntensity();

            for (int i = 0; i < averagedData.Length; i++)
            {
                if (mz[i] >= startMz && mz[i] <= endMz)
                {
                    inRangeMzs.Add(mz[i]);
                    inRangeIsts.Add(intensity[i]);
                }
            }

            return InferMassAux(inRangeMzs.ToArray(), inRangeIsts.ToArray(), inRangeMzs.Count);
        }

        /// <summary>
        /// Auxilary method for inferring masses
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="intensity"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private ICollection<InferredMass> InferMassAux(double[] mz, double[] intensity, int length)
        {
            var results = new List<InferredMass>();
            var protonMass = GetProtonMass();
            // Array.Sort with two arrays sorts intensity ascending and moves each m/z along with
            // its intensity, so the most intense peaks end up last.
            Array.Sort(intensity, mz);
            // Walks down from the most intense peak, taking NumberOfPeaks peaks, e.g. length 10,
            // NumberOfPeaks 3 visits k = 9..7, and k >= 0 stops short spectra.
            for (int i = length - NumberOfPeaks - 1, k = length - 1; k > i && k >= 0; k--)
            {
                // Each chosen peak yields MaxCharge results, for example 3 peaks with MaxCharge 4
                // give 12 masses.
                for (int charge = 1; charge <= MaxCharge; ++charge)
                {
                    // For m/z 500.5 at charge 2: 1001 − 2.01455293376 = 998.98544706624.
                    var p = mz[k] * charge - charge * protonMass;
                    var mass = new InferredMass();
                    mass.Mass = p;
                    mass.Intensity = intensity[k];
                    mass.ChargeStates.Add(new ChargeState { Charge = charge, Mz = mz[k], Intensity = intensity[k] });
                    results.Add(mass);
                }
            }
            return results;
        }

        private double GetProtonMass()
        {
            // This is the proton mass in daltons.
            return 1.00727646688;
        }

        public void SetParameters(ParameterSet parameterSet)
        {
        }
    }
}
