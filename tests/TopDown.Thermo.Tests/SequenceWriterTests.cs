/*
 * Writes a sequence file to a unique temporary path through one SequenceWriter, saves it, then
 * opens the same path with a second writer and checks that the sample's fields survive the round
 * trip. The finally block deletes the file whether the asserts pass or fail.
 */
using System;
using System.IO;
using ThermoFisher.CommonCore.Data.Business;
using Xunit;
using SampleInformation = TopDown.Thermo.SampleInformation;

namespace TopDown.Thermo.Tests
{
    public class SequenceWriterTests
    {
        /// <summary>A new sequence file gets one sample and is saved; opening it again lists that sample.</summary>
        [Fact]
        public void SequenceWriter_SavedSample_IsListedWhenTheFileIsOpenedAgain()
        {
            // The GUID in the name keeps repeated or parallel runs from sharing a file; the "N"
            // format gives 32 hex digits with no dashes.
            string path = Path.Combine(Path.GetTempPath(), "sequence_" + Guid.NewGuid().ToString("N") + ".sld");
            try
            {
                // The first writer is disposed before the path is opened again, so the second
                // instance reads what was saved to disk.
                using (var writer = new SequenceWriter(path))
                {
                    // A new path starts with no samples, which is why exactly one sample is
                    // expected after reopening.
                    Assert.Empty(writer.Samples);
                    writer.AddSampleToSequence(new SampleInformation("ubiquitin_01", "S1", "1:A,1", "method.meth", "", 2.5, SampleType.Unknown, "/data", "Ubiquitin"));
                    Assert.True(writer.SaveSequence());
                }

                using (var reopened = new SequenceWriter(path))
                {
                    var sample = Assert.Single(reopened.Samples);
                    Assert.Equal("S1", sample.SampleId);
                    Assert.Equal("Ubiquitin", sample.SampleName);
                    Assert.Equal("ubiquitin_01", sample.RawFileName);
                    Assert.Equal(2.5, sample.InjectionVolume);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
