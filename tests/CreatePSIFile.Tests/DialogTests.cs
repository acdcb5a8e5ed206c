/*
 * Drives the conversion program's parameters dialog end to end under a virtual X display. Each
 * test writes a RAW file from the sample spectra through the command-line converter, then builds a
 * shell script. The script starts the dialog with a HOME that holds a Desktop folder and finds
 * controls by their window geometry with xwininfo and awk. It clicks them with xdotool, polls
 * until the output files are complete, and kills the dialog. The C# side then checks the files it
 * produced.
 */
using ThermoFisher.UnifiedSearchFile;
using Xunit;

namespace CreatePSIFile.Tests;

/// <summary>
/// The parameters dialog, started with -use_gui under Xvfb and driven as a person would with
/// xdotool: pick the RAW file with the input "..." button (the output name follows), Add, Convert.
/// </summary>
public class DialogTests
{
    [Fact]
    public void DialogQueuesARawToMzmlConversionAndRunsIt()
    {
        // Each test gets its own folder, which also serves as HOME for the dialog and as the
        // working directory of the runs.
        string folder = TestFiles.NewFolder();
        string source = Path.Combine(folder, "source.mzML");
        string raw = WritePickedRaw(folder, source);
        string mzml = Path.Combine(folder, "picked.mzML");

        // The $$ raw string only interpolates {{...}}, so the shell's single braces in "{ echo
        // ...; }" stay literal. The awk line splits each "..." window's geometry on "+", keeps its
        // y offset, and sorts numerically, so head -1 gives the uppermost button. The loop checks
        // for the closing mzML tag after converting UTF-16 to UTF-8, for at most 120 × 0.5 s = 60
        // s. The script then kills the dialog, which stays open after converting.
        string script = $$"""
            {{StartDialog(folder)}}
            sleep 1
            # The upper of the two "..." buttons picks the input file
            browse=$(xwininfo -root -tree | awk '/"\.\.\."/ {split($NF,a,"+"); print a[3], $1}' | sort -n | head -1 | cut -d' ' -f2)
            xdotool mousemove --window $browse 5 5 click 1
            timeout 30 xdotool search --sync --onlyvisible --name "^Open$" > /dev/null || { echo "no file dialog"; kill $pid; exit 1; }
            sleep 1
            xdotool type --delay 20 "{{raw}}"
            xdotool key Return
            sleep 2
            xdotool mousemove --window $(xdotool search --name '^Add$' | head -1) 5 5 click 1
            sleep 1
            xdotool mousemove --window $(xdotool search --name '^Convert$' | head -1) 5 5 click 1
            for i in $(seq 1 120); do
              if [ -f "{{mzml}}" ] && iconv -f utf-16 -t utf-8 "{{mzml}}" 2>/dev/null | grep -q "</mzML>"; then break; fi
              sleep 0.5
            done
            kill $pid
            """;

        // The script's output travels as the assertion message, so a missing file reports what the
        // script printed, such as "no dialog" or "no file dialog".
        var result = ProgramRunner.RunUnderXvfb(folder, script);

        Assert.True(File.Exists(mzml), result.Output);
        // The RAW-to-mzML round trip must give back the spectra the RAW file was written from.
        TestFiles.AssertSameSpectra(TestFiles.SampleSpectra(), TestFiles.ReadMzml(mzml));
    }

    [Fact]
    public void DialogQueuesRawToMgfAndMzmlToSrfWithTheirFiles()
    {
        string folder = TestFiles.NewFolder();
        string source = Path.Combine(folder, "source.mzML");
        string raw = WritePickedRaw(folder, source);
        string mgf = Path.Combine(folder, "picked.mgf");
        string srf = Path.Combine(folder, "typed.srf");

        // $combo is the first window 21 pixels high and $output the lowest (tail -1 after sorting
        // by y) of the 670x20 boxes. pick() opens the file dialog and types a path. Up then Return
        // moves one entry above "RAW to mzML", and five Downs move from there to "mzML to SRF".
        // The final loop waits at most 60 × 0.5 s. It sleeps two more seconds once both files
        // appear, because the SRF is only checked for existence, not completeness.
        string script = $$"""
            {{StartDialog(folder)}}
            sleep 1
            # The conversion list is the only control 21 pixels high; it starts on "RAW to mzML"
            combo=$(xwininfo -root -tree | awk '/ [0-9]+x21\+/ {print $1; exit}')
            browse=$(xwininfo -root -tree | awk '/"\.\.\."/ {split($NF,a,"+"); print a[3], $1}' | sort -n | head -1 | cut -d' ' -f2)
            output=$(xwininfo -root -tree | awk '/ 670x20\+/ {split($NF,a,"+"); print a[3], $1}' | sort -n | tail -1 | cut -d' ' -f2)
            pick() {
              xdotool mousemove --window $browse 5 5 click 1
              timeout 30 xdotool search --sync --onlyvisible --name "^Open$" > /dev/null || { echo "no file dialog"; kill $pid; exit 1; }
              sleep 1
              xdotool type --delay 20 "$1"
              xdotool key Return
              sleep 2
            }
            # "RAW to MGF", one above; the output name is left empty
            xdotool mousemove --window $combo 5 5 click 1
            sleep 1
            xdotool key Up Return
            sleep 1
            pick "{{raw}}"
            xdotool mousemove --window $(xdotool search --name '^Add$' | head -1) 5 5 click 1
            sleep 1
            # "mzML to SRF", five below, with the SRF name typed; the keys go to the dialog once it has the focus back
            xdotool windowfocus --sync $(xdotool search --name "RAW File Utilities" | head -1)
            xdotool mousemove --window $combo 5 5 click 1
            sleep 1
            xdotool key Down Down Down Down Down Return
            sleep 1
            pick "{{source}}"
            xdotool mousemove --window $output 5 5 click 1
            xdotool type --delay 20 "{{srf}}"
            xdotool mousemove --window $(xdotool search --name '^Add$' | head -1) 5 5 click 1
            sleep 1
            xdotool mousemove --window $(xdotool search --name '^Convert$' | head -1) 5 5 click 1
            for i in $(seq 1 60); do
              if [ -f "{{mgf}}" ] && grep -q "END IONS" "{{mgf}}" && [ -f "{{srf}}" ]; then sleep 2; break; fi
              sleep 0.5
            done
            kill $pid
            """;

        var result = ProgramRunner.RunUnderXvfb(folder, script);

        Assert.True(File.Exists(mgf), result.Output);
        // Two "BEGIN IONS" lines means the MGF holds exactly two spectra, matching the two SRF
        // entries checked below.
        Assert.Equal(2, File.ReadAllLines(mgf).Count(l => l == "BEGIN IONS"));
        Assert.True(File.Exists(srf), result.Output);
        var file = new UnifiedFile(srf, SRFFileMode.ReadFileMode);
        // The SRF header records the entry count written by the converter; FileClose releases the
        // file before the folder is reused.
        Assert.Equal(2, file.Header.Entries);
        file.FileClose();
    }

    /// <summary>The RAW file the dialog picks, written from the sample spectra by way of an mzML file.</summary>
    private static string WritePickedRaw(string folder, string source)
    {
        // The mzML source is written first because the RAW file is produced from it by the
        // program's -to_raw mode, with -X naming the input and -R the output.
        TestFiles.WriteMzml(source, TestFiles.SampleSpectra());
        string raw = Path.Combine(folder, "picked.raw");
        var made = ProgramRunner.Run(folder, "-to_raw", "-X" + source, "-R" + raw);
        // Stops the test early if the program made no RAW file, since every dialog step depends on
        // it.
        Assert.True(File.Exists(raw), made.Output);
        return raw;
    }

    /// <summary>Script lines that start the dialog and wait for it; $pid is its process.</summary>
    private static string StartDialog(string folder) => $$"""
        # Mono's file dialog opens on $HOME/Desktop and stops with a message box when it is missing
        export HOME="{{folder}}"
        mkdir -p "$HOME/Desktop"
        mono "{{ProgramRunner.Exe}}" -use_gui &
        pid=$!
        timeout 60 xdotool search --sync --onlyvisible --name "RAW File Utilities" > /dev/null || { echo "no dialog"; kill $pid; exit 1; }
        """;
}
