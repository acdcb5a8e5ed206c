/*
 * Infers average masses from a centroided spectrum by passing its m/z, intensity and sampled-noise
 * arrays to a native THRASH routine in libmidas.dll. The native routine writes a tab-separated
 * peak list to a temporary file. The public InferMass reads that file back, builds one
 * InferredMass with a single charge state per row, and deletes the file. Progress from the native
 * callback is raised as ProgressUpdated events under a static lock. SetParameters validates a
 * ParameterSet and copies its values into the ThrashParameters instance that each run reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.Thrash
{
    public class ThrashDirectAim : IAnalysisToInferMass, INotifyProgressUpdated
    {
        /// <summary>
        /// Signature of the progress callback the native code calls with a current value and a
        /// total; Cdecl matches the imports below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MyCallback(Int32 mz, Int32 total);

        [DllImport("libmidas.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 SimplifiedThrashRawProgress(String outputFilepathPkl, String outputFilepathThrash,
            Double lowMz, Double highMz, Double minSn, Double minRl, Int32 maxCharge, Int32 maxMassDa, Double[] intensity,
            Double[] mz, Int32 dataCount, Double[] noiseMz, Double[] noiseLevel, Double[] noiseBaseline, Int32 noiseCount,
            MyCallback callback);

        /// <summary>
        /// Takes the same arguments as the progress variant, but has no callback.
        /// </summary>
        [DllImport("libmidas.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 SimplifiedThrashRaw(String outputFilepathPkl, String outputFilepathThrash,
            Double lowMz, Double highMz, Double minSn, Double minRl, Int32 maxCharge, Int32 maxMassDa, Double[] intensity,
            Double[] mz, Int32 dataCount, Double[] noiseMz, Double[] noiseLevel, Double[] noiseBaseline, Int32 noiseCount);

        // to make the lock object thread safe.
        private static readonly Object padlock = new Object();
        /// <summary>
        /// The property has only a getter, but SetParameters changes the fields of the object it
        /// returns, so a caller-supplied instance is modified in place.
        /// </summary>
        public ThrashParameters Parameters { get; }

        public ThrashDirectAim()
        {
            Parameters = new ThrashParameters();
        }

        public ThrashDirectAim(ThrashParameters parameters)
        {
            Parameters = parameters;
        }

        #region TopDown.Mass inference interface

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        public MassType MassType
        {
            get { return MassType.Average; }
        }

        public PeakDataType PeakDataType { get { return PeakDataType.Centroid; } }

        public ICollection<InferredMass> InferMass(IMzSpectrum averagedData)
        {
            // Zero and Double.MaxValue act as sentinels that the private overload replaces with
            // the spectrum's FirstMz and LastMz.
            return InferMass(averagedData, 0, Double.MaxValue);
        }

        public ICollection<InferredMass> InferMass(IMzSpectrum averagedData, Double startMz, Double endMz)
        {
            var outputPathPkl = Path.GetTempFileName();
            var noise = averagedData.SampledNoise;
            // The cast throws InvalidCastException unless the spectrum also implements
            // IMzIntensityData.
            InferMass(outputPathPkl, (IMzIntensityData)averagedData, noise, startMz, endMz);
            var outputTextPkl = File.ReadAllText(outputPathPkl);
            var massList = new List<InferredMass>();
            var newline = new string[] { Environment.NewLine };
            // Blank rows are dropped, so an empty output file yields an empty list.
            var dataRows = outputTextPkl.Split(newline, StringSplitOptions.RemoveEmptyEntries);
            foreach (var dataRow in dataRows)
            {
                var colToken = dataRow.Split(new []{'\t'}, StringSplitOptions.RemoveEmptyEntries);
                var mass = new InferredMass
                {
                    Mass = Convert.ToDouble(colToken[2]),
                    Intensity = Convert.ToDouble(colToken[4]),
                    SumIntensity = Convert.ToDouble(colToken[4])
                };
                var mz = Convert.ToDouble(colToken[0]);
                // Charge is estimated as mass divided by m/z and rounded; for example, mass 10000
                // at m/z 1000.5 gives 9.995, which rounds to 10.
                var charge = (int) Math.Round(mass.Mass / mz);
                mass.ChargeStates.Add(new ChargeState { Charge = charge, Mz = mz });
                massList.Add(mass);
            }

            File.Delete(outputPathPkl);

            return massList;
        }

        /// <summary>
        /// This attribute lets the catch below handle corrupted-state exceptions, such as access
        /// violations raised inside the native call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InferMass(String outputPklFilePath,
            IMzIntensityData averagedData, ISampledNoise noise,
            Double minMz = 0d, Double maxMz = Double.MaxValue)
        {
             
            var sn = Parameters.SignalToNoiseCutoff;
            var minRl = Parameters.MinimumRL;
            var charge = Parameters.MaximumCharge;
            var mass = Parameters.MaximumMass;

            // we need low to high, not the reverse!
            var mzOrig = averagedData.GetMz();
            var intensityOrig = averagedData.GetIntensity();
            var minMzOrig = averagedData.FirstMz;
            var maxMzOrig = averagedData.LastMz;
            var numPts = averagedData.Length;

            // The data is reversed into new arrays so the arrays returned by GetMz and
            // GetIntensity are left unchanged.
            var mz = new double[mzOrig.Length];
            Array.Copy(mzOrig, mz, mzOrig.Length);
            Array.Reverse(mz);

            var intensity = new double[intensityOrig.Length];
            Array.Copy(intensityOrig, intensity, intensityOrig.Length);
            Array.Reverse(intensity);

            // The noise arrays are passed to the native call in their original order, without
            // reversing.
            var noiseMzOrig = noise.GetMz();
            var noiseLevelOrig = noise.GetIntensity();
            var noiseBaseline =  noise.GetBaseline();
            var numNoisePts = noise.Length;

            if (minMz == 0)
            {
                minMz = minMzOrig;
            }

            if (maxMz == Double.MaxValue)
            {
                maxMz = maxMzOrig;
            }

            const Int32 maximumTries = 30;
            // The loop makes at most 29 calls and stops after the first one that does not throw.
            // If every attempt throws, the method returns without raising an error, and the caller
            // then reads whatever the temporary file contains.
            for (var attempt = 1; attempt < maximumTries; ++attempt)
            {
                try
                {
                    SimplifiedThrashRawProgress(outputPklFilePath, null, minMz, maxMz, sn, minRl, charge, mass, intensity,
                        mz, numPts, noiseMzOrig, noiseLevelOrig, noiseBaseline, numNoisePts, HandleProgress);
                }
                catch
                {
                    Console.WriteLine(@"Failed, attempt #{0}.", attempt + 1);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Because padlock is static, progress events from every instance are serialised, including
        /// callbacks that arrive from native code.
        /// </summary>
        private void HandleProgress(Int32 mzProgress, Int32 total)
        {
            lock (padlock)
            {
                ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(mzProgress, total));
            }
        }

        #endregion

        #region IParameterized interface

        public void ValidateParameterSet(ParameterSet parameterSet)
        {
            // The set of existing keys is built once and then checked for each of the four
            // supported parameters together with its default string.
            var parameterKeys = new HashSet<string>(from x in parameterSet.Parameters select x.Key);
            ParameterSet.CheckParameter(parameterKeys, parameterSet, "SignalToNoiseCutoff", "3");
            ParameterSet.CheckParameter(parameterKeys, parameterSet, "MinimumRL", "0.9");
            ParameterSet.CheckParameter(parameterKeys, parameterSet, "MaximumCharge", "25");
            ParameterSet.CheckParameter(parameterKeys, parameterSet, "MaximumMass", "60000");
        }

        public void SetParameters(ParameterSet parameterSet)
        {
            var parameters = Parameters;
            ValidateParameterSet(parameterSet);
            // Keys that match no case are skipped, so only the four known parameters change the
            // settings.
            foreach (var parameter in parameterSet.Parameters)
            {
                switch (parameter.Key)
                {
                    case "SignalToNoiseCutoff":
                        parameters.SignalToNoiseCutoff = parameter.GetValue<Double>();
                        break;
                    case "MinimumRL":
                        parameters.MinimumRL = parameter.GetValue<Double>();
                        break;
                    case "MaximumCharge":
                        parameters.MaximumCharge = parameter.GetValue<Int32>();
                        break;
                    case "MaximumMass":
                        parameters.MaximumMass = parameter.GetValue<Int32>();
                        break;

                }
            }
        }
        #endregion
    }
}
