using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TopDown.Deconvolution;
using TopDown.Thrash;

namespace ThrashWrapper
{
    /// <summary>
    /// Helper process of ThrashWrapperAim: reads one ThrashWrapperInput from stdin, runs THRASH on it
    /// in this process and writes back the List of InferredMass, or the exception, to stdout.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            IFormatter formatter = new BinaryFormatter();
            try
            {
                ThrashWrapperInput input;
                using (Stream stream = Console.OpenStandardInput())
                {
                    input = (ThrashWrapperInput)formatter.Deserialize(stream);
                }

                var aim = new ThrashDirectAim(input.Parameters);
                var masses = new List<InferredMass>(aim.InferMass(input.Spectrum, input.StartMz, input.EndMz));

                formatter.Serialize(Console.OpenStandardOutput(), masses);
            }
            catch (Exception e)
            {
                formatter.Serialize(Console.OpenStandardOutput(), new InvalidOperationException("ThrashWrapper Exception", e));
            }
        }
    }
}
