/*
 * Starts the MassSpecPlotExample program under Mono inside a virtual X display (xvfb-run) and
 * waits for it to exit, all in the constructor. It keeps the exit code and all the text the
 * program wrote, with standard error after standard output. Ranges then finds a named line in that
 * text and parses the x and y range printed on it. The program is also given a temporary PNG path,
 * which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace ThermoFisher.CommonCore.MassSpecPlot.Tests
{
    /// <summary>
    /// Runs the example window once under xvfb-run and Mono (closing as soon as it has zoomed
    /// its plots) and reads back the ranges it printed.
    /// </summary>
    public sealed class ExampleRun : IDisposable
    {
        public ExampleRun()
        {
            string exe = ExamplePath("MassSpecPlotExample");
            // A GUID makes the image name unique, so runs in parallel never write to the same
            // file.
            ImagePath = Path.Combine(Path.GetTempPath(), "massspecplot-" + Guid.NewGuid().ToString("N") + ".png");
            // The -a option lets xvfb-run pick a free display number, so several runs can share
            // one machine.
            var start = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" 0 \"" + ImagePath + "\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end;
                // if the child filled an unread error pipe it would block, and the first ReadToEnd
                // would never return.
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                // Both streams are already at their end here; the 120000 ms limit is two minutes.
                if (!process.WaitForExit(120000))
                {
                    // Kill(true) ends the whole process tree, so mono under xvfb-run is stopped
                    // too.
                    process.Kill(true);
                    throw new TimeoutException(exe);
                }

                Output += error.Result;
                ExitCode = process.ExitCode;
            }
        }

        public void Dispose()
        {
            // The image can be missing if the program failed before it saved one.
            if (File.Exists(ImagePath))
            {
                File.Delete(ImagePath);
            }
        }

        public string Output { get; }

        public int ExitCode { get; }

        public string ImagePath { get; }

        /// <summary>The x and y range printed on the line that starts with name.</summary>
        public (double XLow, double XHigh, double YLow, double YHigh) Ranges(string name)
        {
            // Multiline makes ^ match at every line start, and the colon must follow the name
            // directly; so "chromatogram" does not match the line "chromatogram zoomed in x: ...".
            // Each \S+ takes one number, and a space must follow the fourth. Only the first
            // matching line is used; "name: x 0 - 10, y 0 - 100 " gives (0, 10, 0, 100).
            Match m = Regex.Match(Output, "^" + Regex.Escape(name) + @": x (\S+) - (\S+), y (\S+) - (\S+) ", RegexOptions.Multiline);
            if (!m.Success)
            {
                throw new InvalidOperationException("no line '" + name + "' in:\n" + Output);
            }

            return (D(m.Groups[1].Value), D(m.Groups[2].Value), D(m.Groups[3].Value), D(m.Groups[4].Value));
        }

        public static double D(string text)
        {
            // The invariant culture reads "2.5" with a point whatever the machine's locale; text
            // that is not a number throws FormatException.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string ExamplePath(string example)
        {
            string dir = AppContext.BaseDirectory;
            // This walks up one parent at a time; GetDirectoryName returns null above the root,
            // which ends the loop.
            while (dir != null && !Directory.Exists(Path.Combine(dir, "examples", example)))
            {
                dir = Path.GetDirectoryName(dir);
            }

            if (dir == null)
            {
                throw new DirectoryNotFoundException("examples/" + example);
            }

            // Always points at the Debug net48 build output of the example.
            return Path.Combine(dir, "examples", example, "bin", "Debug", "net48", example + ".exe");
        }
    }
}
