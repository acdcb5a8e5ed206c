/*
 * Infers monoisotopic masses from a profile spectrum by running an external executable. The
 * parameters, a copy of the spectrum and the m/z window are binary-serialized to the child's
 * standard input. Its standard output is read back either as a list of masses or as a serialized
 * exception to rethrow. Parameters come only through the constructor, because SetParameters is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.Thrash
{
    public class ThrashWrapperAim : IAnalysisToInferMass
    {
        public ThrashParameters Parameters { get; private set; }
        public string Filename { get; set; }
        public string WorkingDirectory { get; set; } = null;

        public ThrashWrapperAim(ThrashParameters parameters, string filename, string workingDirectory = null)
        {
            Parameters = parameters;
            Filename = filename;
            WorkingDirectory = workingDirectory;
        }

        public MassType MassType => MassType.Monoisotopic;
        public PeakDataType PeakDataType => PeakDataType.Profile;

        /// <summary>
        /// The default window runs from half the first m/z to twice the last, so a spectrum
        /// covering 400 to 1600 is searched from 200 to 3200.
        /// </summary>
        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum)
            => InferMass(spectrum, spectrum.FirstMz/2, spectrum.LastMz*2);

        [HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        public ICollection<InferredMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz)
        {
            if (spectrum == null || spectrum.Length == 0)
                throw new ArgumentException("Invalid spectrum", nameof(spectrum));
            if (!(spectrum is IProfileSpectrum))
                throw new InvalidDataException("Thrash only works on profile data.");

            // The spectrum is rebuilt as a plain MzSpectrum from its m/z and intensity arrays plus
            // sampled noise, so only those values are serialized.
            var input = new ThrashWrapperInput
            {
                Parameters = Parameters,
                Spectrum = new MzSpectrum(spectrum.GetMz(), spectrum.GetIntensity())
                {
                    SampledNoise = spectrum.SampledNoise
                },
                StartMz = startMz,
                EndMz = endMz
            };
            ICollection<InferredMass> masses;

            // Redirecting the standard streams requires UseShellExecute to be false.
            var process = new Process {StartInfo = {FileName = Filename, RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden}};
            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                process.StartInfo.WorkingDirectory = WorkingDirectory;
            }

            process.Start();
            // Standard error is drained asynchronously, so it is consumed while standard output is
            // read to the end below.
            process.BeginErrorReadLine();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(process.StandardInput.BaseStream, input);
            // Closing standard input gives the child end-of-input before the blocking read of its
            // output.
            process.StandardInput.Close();

            var output = new MemoryStream();
            // This returns only once the child closes standard output. Buffering the output lets
            // it be rewound for a second deserialization attempt.
            process.StandardOutput.BaseStream.CopyTo(output);
            try
            {
                output.Seek(0, SeekOrigin.Begin);
                // Empty output counts as no masses found.
                if (!output.CanRead || output.Length == 0)
                    masses = new List<InferredMass>();
                else
                    masses = (List<InferredMass>)formatter.Deserialize(output);
            }
            catch (Exception)
            {
                // If the output was not a mass list, it is deserialized again as an exception and
                // thrown. If that cast fails too, the new error propagates instead.
                output.Seek(0, SeekOrigin.Begin);
                throw (Exception)formatter.Deserialize(output);
            }
            finally
            {
                // This runs on every path, so the child is waited for and its handle released.
                process.WaitForExit();
                process.Close();
            }

            return masses;
        }

        public void SetParameters(ParameterSet parameterSet)
        {
            throw new NotSupportedException();
        }
    }
}
