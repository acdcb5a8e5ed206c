/*
 * Round-trips msalign text through MsalignReader and MsalignWriter and checks that a block missing
 * required fields is refused. The first test parses the text, writes the targets to a file, parses
 * that file and compares every header field and peak line. Both the writer and the reader must
 * therefore keep the tab-separated scan lists and the three-column peak lines intact.
 */
using TopDown.IO.Msalign;
using TopDown.Search;
using Xunit;

namespace TopDown.IO.Tests;

public class MsalignTests
{
    /// <summary>
    /// One block after a comment line: KEY=VALUE header fields, tab-separated scan lists, then peak
    /// lines of mass, intensity and charge.
    /// </summary>
    private const string Text =
        "#comment line\n" +
        "BEGIN IONS\n" +
        "ID=7\nFRACTION_ID=0\nFILE_NAME=run.raw\nSCANS=12\nFRAGMENT_SCANS=12\t13\nRETENTION_TIME=301.5\nLEVEL=2\nACTIVATION=HCD\n" +
        "MS_ONE_ID=3\nMS_ONE_SCAN=11\nPRECURSOR_SCANS=10\t11\nPRECURSOR_MZ=1001.5\nPRECURSOR_CHARGE=10\nPRECURSOR_MASS=10005.9\nPRECURSOR_INTENSITY=250000\n" +
        "1500.7\t1200\t2\n2300.25\t800\t3\n" +
        "END IONS\n";

    [Fact]
    public async Task WriteThenParse_GivesTheSameTargets()
    {
        using var files = new TestFiles();
        var targets = (await new MsalignReader().ParseText(Text)).Cast<MsalignTarget>().ToList();

        string path = files.PathOf("out.msalign");
        await MsalignWriter.Write(path, targets);
        var target = (MsalignTarget)(await new MsalignReader().Parse(path)).Single();

        // MS_ONE_ID surfaces as PrecursorId and ACTIVATION as FragmentationMethodId.
        Assert.Equal((7, 0, "run.raw", 301.5, 2, "HCD", 3), (target.Id, target.FractionId, target.Filename, target.RetentionTime, target.Level, target.FragmentationMethodId, target.PrecursorId));
        Assert.Equal(new[] { 12, 13 }, target.ScanNumbers);
        Assert.Equal(new[] { 10, 11 }, target.PrecursorScanNumbers);
        // PRECURSOR_MZ lands on the target, mass and intensity on its Precursor, and the charge on
        // the Precursor's single charge state.
        Assert.Equal((1001.5, 10005.9, 250000.0), (target.Mz, target.Precursor.Mass, target.Precursor.Intensity));
        Assert.Equal(10, target.Precursor.ChargeStates.Single().Charge);
        Assert.Equal(new[] { (1500.7, 1200.0, 2), (2300.25, 800.0, 3) }, target.Fragments.Select(x => (x.Mass, x.Intensity, x.ChargeStates.Single().Charge)));

        // The target is one fragment set as seen through ITarget.
        var set = ((ITarget)target).FragmentSets.Single();
        Assert.Equal("HCD", set.FragmentationMethodId);
        Assert.Equal(2, set.Fragments.Count);
    }

    [Fact]
    public async Task BlockWithoutLevelAndActivation_NamesWhatIsMissing()
    {
        // Both lines are removed, so the one message must name both missing values together,
        // fragmentation method first.
        string text = Text.Replace("LEVEL=2\n", "").Replace("ACTIVATION=HCD\n", "");

        var ex = await Assert.ThrowsAsync<TopDownException>(() => new MsalignReader().ParseText(text));

        Assert.Equal("Fragmentation Method Id is missing, Level is null", ex.Message);
    }
}
