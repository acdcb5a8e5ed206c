/*
 * Runs PlotCoreExample under Mono without a display, passing it a temporary PNG path. It then
 * checks that the program succeeded and that the file is larger than 1000 bytes and begins like a
 * PNG. The finally block deletes the file whether or not the asserts pass.
 */
using System.IO;
using Xunit;

namespace ThermoFisher.CommonCore.PlotCore.Tests
{
    public class PlotCoreTests
    {
        [Fact]
        public void SpectrumWithAxesAndLabelsIsRenderedToPng()
        {
            string png = Path.Combine(Path.GetTempPath(), "plotcore-" + System.Guid.NewGuid().ToString("N") + ".png");
            try
            {
                var result = MonoRunner.Run(MonoRunner.ExamplePath("PlotCoreExample"), "\"" + png + "\"", false);

                Assert.True(result.ExitCode == 0, result.Output);
                byte[] bytes = File.ReadAllBytes(png);
                Assert.True(bytes.Length > 1000);
                // These are the first four bytes of the standard PNG signature; bytes[..4] takes
                // exactly those four.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes[..4]);
            }
            finally
            {
                // File.Delete does not throw when the file is missing, such as after the program
                // failed.
                File.Delete(png);
            }
        }
    }
}
