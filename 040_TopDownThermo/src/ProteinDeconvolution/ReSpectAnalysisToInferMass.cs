/*
 * Infers monoisotopic protein masses from a profile spectrum by running the executable named by
 * Filename as a child process. InferMass builds a ReSpectWrapperInput from Parameters and the
 * spectrum and serializes it with BinaryFormatter onto the child's standard input. It then reads
 * all standard output back and deserializes either a result collection or an exception. Each
 * result group becomes an InferredMass with its charge states, kept only when some charge state's
 * m/z lies in the requested window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using TopDown.Deconvolution;
using TopDown.Interfaces;
using IMzSpectrum = TopDown.Deconvolution.IMzSpectrum;

namespace TopDown.Thermo.ProteinDeconvolution
{
    public partial class ReSpectAnalysisToInferMass : IAnalysisToInferMass
    {
        public ReSpectAnalysisToInferMass(ReSpectParameters parameters, string filename, string workingDirectory)
        {
            Parameters = parameters;
            Filename = filename;
            WorkingDirectory = workingDirectory;
        }

        public MassType MassType => MassType.Monoisotopic;

        public PeakDataType PeakDataType => PeakDataType.Profile;

        public ReSpectParameters Parameters { get; }

        public string Filename { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Widens the default window to half the first m/z through twice the last; for a spectrum
        /// spanning 500 to 2000 the window is 250 to 4000.
        /// </summary>
        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum)
        {
            return InferMass(spectrum, spectrum.FirstMz / 2f, spectrum.LastMz * 2f);
        }

        /// <summary>
        /// On the .NET Framework these attributes let catch blocks in this method receive
        /// corrupted-state exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz)
        {
            if (spectrum == null || spectrum.Length == 0) throw new ArgumentException("Invalid spectrum", "spectrum");
            if (!(spectrum is IProfileSpectrum)) throw new InvalidDataException("ReSpect only works on profile data.");

            ReSpectWrapperInput wrapperInput = new ReSpectWrapperInput
            {
                Method = Parameters.GetMethodReSpect(),
                Spectrum = spectrum.ToSpectrum()
            };

            // The input range always follows the spectrum's own bounds, replacing whatever
            // Parameters.InputMzLow and InputMzHigh held.
            wrapperInput.Method.InputMzLow = spectrum.FirstMz;
            wrapperInput.Method.InputMzHigh = spectrum.LastMz;
            // Values below 3000 are rejected before any process starts; exactly 3000 passes.
            if (wrapperInput.Method.OutputMassHigh < 3000f)
            {
                throw new ArgumentOutOfRangeException("OutputMassHigh", wrapperInput.Method.OutputMassHigh, "Output Mass High must be greater than 3000");
            }

            CollectionGroupResultData<ItemResultDataReSpect> results;
            var reSpectExe = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = this.Filename,
                    WorkingDirectory = this.WorkingDirectory,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                },
            };
            reSpectExe.Start();
            // Starts asynchronous reading of standard error so that pipe keeps draining; no
            // handler is attached, so its lines are dropped.
            reSpectExe.BeginErrorReadLine();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(reSpectExe.StandardInput.BaseStream, wrapperInput);
            // Closing standard input marks the end of the serialized request for the child.
            reSpectExe.StandardInput.Close();
            var memoryStream = new MemoryStream();
            // Output is buffered completely so it can be rewound and deserialized a second time if
            // the first attempt fails.
            reSpectExe.StandardOutput.BaseStream.CopyTo(memoryStream);
            try
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                results = (CollectionGroupResultData<ItemResultDataReSpect>)formatter.Deserialize(memoryStream);

            }
            catch
            {
                // A payload that is not the result collection is read again as an Exception and
                // rethrown; if that read also fails, its own error propagates instead.
                memoryStream.Seek(0, SeekOrigin.Begin);
                throw (Exception)formatter.Deserialize(memoryStream);
            }
            finally
            {
                // Runs on success and on failure, so the child is always waited for and its handle
                // released.
                reSpectExe.WaitForExit();
                reSpectExe.Close();
            }

            var res = new List<InferredMass>();
            foreach (var result in results)
            {
                // Intensity and SumIntensity both take the group's SumIntensity.
                var inferredMass = new InferredMass
                {
                    Mass = result.MonoisotopicMass,
                    Intensity = result.SumIntensity,
                    Score = result.Score,
                    SumIntensity = result.SumIntensity
                };
                bool processIt = false;
                foreach (var chargeResult in result.ItemResultDataList)
                {
                    inferredMass.ChargeStates.Add(new ChargeState
                    {
                        Charge = chargeResult.Charge,
                        Intensity = chargeResult.Intensity,
                        Mz = chargeResult.Mz
                    });
                    // Bounds are inclusive; one charge state inside the window keeps the whole
                    // mass, including its charge states outside it.
                    if (chargeResult.Mz >= startMz && chargeResult.Mz <= endMz)
                    {
                        processIt = true;
                    }
                }
                if (processIt) res.Add(inferredMass);
            }

            return res;
        }
    }
}
