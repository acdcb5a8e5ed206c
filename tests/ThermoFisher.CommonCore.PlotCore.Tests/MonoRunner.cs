/*
 * Helpers that find an example program's built exe and run it under Mono, returning its exit code
 * and everything it printed. ExamplePath walks up from the test's base directory until an examples
 * folder holds the named example. Run wraps the command in xvfb-run when the program needs a
 * display, and runs plain mono otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ThermoFisher.CommonCore.PlotCore.Tests
{
    /// <summary>
    /// Finds an example's built exe and runs it under Mono.
    /// </summary>
    internal static class MonoRunner
    {
        public static string ExamplePath(string example)
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "examples", example)))
            {
                dir = Path.GetDirectoryName(dir);
            }
            if (dir == null)
            {
                throw new DirectoryNotFoundException("examples/" + example);
            }
            return Path.Combine(dir, "examples", example, "bin", "Debug", "net48", example + ".exe");
        }

        /// <summary>
        /// The arguments are appended as given, so the caller must quote paths that contain spaces.
        /// </summary>
        public static (int ExitCode, string Output) Run(string exe, string arguments, bool needsDisplay, int timeoutMs = 120000)
        {
            var start = needsDisplay
                ? new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" " + arguments)
                : new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                // The returned text is all of standard output followed by all of standard error.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                if (!process.WaitForExit(timeoutMs))
                {
                    // Kill(true) ends the whole tree, including mono started by xvfb-run.
                    process.Kill(true);
                    throw new TimeoutException(exe);
                }
                return (process.ExitCode, output);
            }
        }
    }
}
