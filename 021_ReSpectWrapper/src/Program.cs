/*
 * Runs one protein deconvolution as a stdin/stdout worker. It reads a binary-serialized input
 * object from standard input, passes its spectrum and method to the deconvolution engine, and
 * writes the binary-serialized result collection to standard output. If any step throws, it writes
 * a wrapped exception to standard output instead, so a reader of that stream gets either results
 * or an InvalidOperationException.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using TopDown.Thermo.ProteinDeconvolution;
using ThermoFisher.ProteinDeconvolution.Access;
using ThermoFisher.ProteinDeconvolution.DataStructure;

namespace ReSpectWrapper
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // Get Parameters
                ReSpectWrapperInput wrapperInput = GetParameters();
                MethodReSpect parameters = wrapperInput.Method;
                Spectrum spectrum = wrapperInput.Spectrum;

                // Perform Deconvolution
                ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>> deconvolutionEngine =
                    new ProteinDeconvolutionAccess<MethodReSpect, CollectionGroupResultData<ItemResultDataReSpect>>();
                // The spectrum and parameters are both set before Deconvolve runs, and results are
                // read only afterwards.
                deconvolutionEngine.SetInputSpectrum(spectrum);
                deconvolutionEngine.SetParameters(parameters);
                deconvolutionEngine.Deconvolve();

                // Obtain Deconvolution Result
                CollectionGroupResultData<ItemResultDataReSpect> results = deconvolutionEngine.GetDeconvolutionResults();

                // A null result is replaced with an empty collection, so standard output still
                // receives a result object.
                if (results == null)
                {
                    results = new CollectionGroupResultData<ItemResultDataReSpect>();
                }

                //Write back to stdOut
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(Console.OpenStandardOutput(), results);
            }
            catch (Exception e)
            {
                // The fixed message marks the failure, and the caught exception is kept as
                // InnerException.
                InvalidOperationException exception = new InvalidOperationException("ReSpectWrapper Exception", e);
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(Console.OpenStandardOutput(), exception);
            }
        }

        private static ReSpectWrapperInput GetParameters()
        {
            using (Stream stream = Console.OpenStandardInput())
            {
                IFormatter formatter = new BinaryFormatter();
                // If the stream holds some other type, the cast throws, and Main's catch reports
                // that error like any other.
                ReSpectWrapperInput wrapperInput = (ReSpectWrapperInput)formatter.Deserialize(stream);
                stream.Close();
                return wrapperInput;
            }
        }
    }
}
