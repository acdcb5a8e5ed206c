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
        // This folder also serves as HOME for the dialog's file picker.
        string folder = TestFiles.NewFolder();
        string source = Path.Combine(folder, "source.mzML");
        TestFiles.WriteMzml(source, TestFiles.SampleSpectra());
        string raw = Path.Combine(folder, "picked.raw");
        var made = ProgramRunner.Run(folder, "-to_raw", "-X" + source, "-R" + raw);
        Assert.True(File.Exists(raw), made.Output);
        string mzml = Path.Combine(folder, "picked.mzML");

        // The $$ raw string keeps the single braces of awk and the shell literal, while {{...}}
        // inserts values. The final loop waits up to 60 s (120 x 0.5 s) for the closing </mzML>
        // tag, read after converting from UTF-16, since the file exists before it is complete.
        string script = $$"""
            # Mono's file dialog opens on $HOME/Desktop and stops with a message box when it is missing
            export HOME="{{folder}}"
            mkdir -p "$HOME/Desktop"
            mono "{{ProgramRunner.Exe}}" -use_gui &
            pid=$!
            timeout 60 xdotool search --sync --onlyvisible --name "RAW File Utilities" > /dev/null || { echo "no dialog"; kill $pid; exit 1; }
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

        var result = ProgramRunner.RunUnderXvfb(folder, script);

        // The mzML only exists if the Add and Convert clicks reached the dialog.
        Assert.True(File.Exists(mzml), result.Output);
        TestFiles.AssertSameSpectra(TestFiles.SampleSpectra(), TestFiles.ReadMzml(mzml));
    }
}
