using System.Diagnostics;
using System.Text;
using Xunit;

// The conversions each start mono; one at a time keeps the machine's cores for them
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CreatePSIFile.Tests;

/// <summary>
/// Runs the built CreatePSIFile.exe under mono, in a folder of its own.
/// </summary>
internal static class ProgramRunner
{
    private static readonly Lazy<string> ExePath = new(FindExe);

    public static string Exe => ExePath.Value;

    /// <summary>
    /// The output of one run: exit code and everything written to the console.
    /// </summary>
    public sealed record Result(int ExitCode, string Output);

    /// <summary>
    /// Runs the exe with these arguments under mono. Standard input is closed at once, so any
    /// "replace the file?" question is answered with no.
    /// </summary>
    public static Result Run(string workFolder, params string[] args)
    {
        var info = new ProcessStartInfo("mono")
        {
            WorkingDirectory = workFolder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(Exe);
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        return Start(info, TimeSpan.FromMinutes(3));
    }

    /// <summary>
    /// Runs a shell script under a fresh Xvfb display (xvfb-run -a) of 1280x1024 pixels.
    /// </summary>
    public static Result RunUnderXvfb(string workFolder, string script)
    {
        string scriptFile = Path.Combine(workFolder, "drive.sh");
        File.WriteAllText(scriptFile, script);
        var info = new ProcessStartInfo("xvfb-run")
        {
            WorkingDirectory = workFolder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add("-a");
        // A screen large enough for the whole dialog, in true colour
        info.ArgumentList.Add("-s");
        info.ArgumentList.Add("-screen 0 1280x1024x24");
        info.ArgumentList.Add("bash");
        info.ArgumentList.Add(scriptFile);
        return Start(info, TimeSpan.FromMinutes(4));
    }

    private static Result Start(ProcessStartInfo info, TimeSpan timeout)
    {
        var output = new StringBuilder();
        using var process = new Process { StartInfo = info };
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.Start();
        process.StandardInput.Close();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!process.WaitForExit((int)timeout.TotalMilliseconds))
        {
            process.Kill(entireProcessTree: true);
            throw new TimeoutException($"{info.FileName} did not finish in {timeout}: {output}");
        }

        process.WaitForExit();
        lock (output)
        {
            return new Result(process.ExitCode, output.ToString());
        }
    }

    /// <summary>
    /// The exe is built by the project reference into 007's own output folder, in the same
    /// configuration as this test assembly.
    /// </summary>
    private static string FindExe()
    {
        string here = AppContext.BaseDirectory;
        string configuration = here.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug";
        DirectoryInfo? folder = new DirectoryInfo(here);
        while (folder != null && !Directory.Exists(Path.Combine(folder.FullName, "007_ThermoFisherCreatePSIFile")))
        {
            folder = folder.Parent;
        }

        if (folder == null)
        {
            throw new FileNotFoundException("The repository root (with 007_ThermoFisherCreatePSIFile) was not found above " + here);
        }

        string exe = Path.Combine(folder.FullName, "007_ThermoFisherCreatePSIFile", "bin", configuration, "net48", "CreatePSIFile.exe");
        if (!File.Exists(exe))
        {
            throw new FileNotFoundException("CreatePSIFile.exe has not been built", exe);
        }

        return exe;
    }
}
