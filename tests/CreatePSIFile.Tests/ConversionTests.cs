using ThermoFisher.UnifiedSearchFile;
using Xunit;

namespace CreatePSIFile.Tests;

/// <summary>
/// Each conversion the command line offers, run from the built exe under mono on files made
/// here, with the result read back.
/// </summary>
public class ConversionTests
{
    /// <summary>
    /// Makes a RAW file from the sample spectra (through -to_raw) in the folder.
    /// </summary>
    private static string MakeRaw(string folder, string name = "sample.raw")
    {
        // The RAW file is made by the program's own -to_raw, so these tests rely on that
        // conversion working before any other RAW test can pass.
        string mzml = Path.Combine(folder, "source.mzML");
        TestFiles.WriteMzml(mzml, TestFiles.SampleSpectra());
        string raw = Path.Combine(folder, name);
        var result = ProgramRunner.Run(folder, "-to_raw", "-X" + mzml, "-R" + raw);
        Assert.True(File.Exists(raw), result.Output);
        return raw;
    }

    private static List<Spectrum> RawToSpectra(string folder, string raw)
    {
        // The export name comes from the RAW file's base name, so exporting sample.raw and
        // copy.raw into one folder gives two different mzML files.
        string mzml = Path.Combine(folder, Path.GetFileNameWithoutExtension(raw) + "_export.mzML");
        var result = ProgramRunner.Run(folder, "-to_mzml", "-R" + raw, "-X" + mzml);
        Assert.True(File.Exists(mzml), result.Output);
        return TestFiles.ReadMzml(mzml);
    }

    /// <summary>
    /// Writes an SRF file of two peak lists (MH+ 1000.5 at +2 and 1500.25 at +3) with a search
    /// result for the first one and three parameter lines.
    /// </summary>
    private static string MakeSrf(string folder)
    {
        string path = Path.Combine(folder, "search.srf");
        var file = new UnifiedFile(path, SRFFileMode.WriteFileMode);
        "run01.raw".ToCharArray().CopyTo(file.Header.AnalysisFile, 0);
        "sequest.params".ToCharArray().CopyTo(file.Header.ParamsFile, 0);
        // Two entries are declared before either peak list is written at index 0 or 1.
        file.NumberOfEntries(2);
        // Index 0 holds scan 10 at +2; with AnalysisFile "run01.raw" it is exported as
        // run01.10.10.2.dta.
        file.WriteDta(0, 10, 10, new DtaHeader { Mass = 1000.5, Charge = 2, MSn = 2, Peaks = 3 },
            [new DtaPeak { Mass = 150.5f, Intensity = 100 }, new DtaPeak { Mass = 250.25f, Intensity = 300 }, new DtaPeak { Mass = 420.125f, Intensity = 50 }]);
        var outHeader = new OutHeader { PeptideMass = 1000.5, Charge = 2, Peptides = 1 };
        var peptide = new PeptideEntry { Mass = 1000.51, Xcorr = 2.5f, Match = 1 };
        "K.PEPTIDER.A".ToCharArray().CopyTo(peptide.Sequence, 0);
        // Only entry 0 gets a search result, so entry 1 must come out with no .out file.
        file.WriteOut(0, outHeader, [peptide], []);
        file.WriteDta(1, 12, 12, new DtaHeader { Mass = 1500.25, Charge = 3, MSn = 2, Peaks = 2 },
            [new DtaPeak { Mass = 300.5f, Intensity = 10 }, new DtaPeak { Mass = 700.75f, Intensity = 20 }]);
        file.ParamsFile = ["[SEQUEST]", "peptide_mass_tolerance = 1.5", "fragment_ion_tolerance = 1.0"];
        file.WriteParams();
        // The header goes last, once the entry count and the parameter line count it records are
        // known.
        file.Header.NumberOfParamsLines = file.ParamsFile.Count;
        file.WriteFileHeader(2);
        file.FileClose();
        return path;
    }

    [Fact]
    public void MzmlToRawAndBackGivesTheSameSpectra()
    {
        string folder = TestFiles.NewFolder();
        string raw = MakeRaw(folder);

        TestFiles.AssertSameSpectra(TestFiles.SampleSpectra(), RawToSpectra(folder, raw));
    }

    [Fact]
    public void CopyRawKeepsTheSpectra()
    {
        string folder = TestFiles.NewFolder();
        string raw = MakeRaw(folder);
        string copy = Path.Combine(folder, "copy.raw");

        var result = ProgramRunner.Run(folder, "-copy_raw", "-R" + raw, "-O" + copy);

        Assert.True(File.Exists(copy), result.Output);
        TestFiles.AssertSameSpectra(RawToSpectra(folder, raw), RawToSpectra(folder, copy));
    }

    [Fact]
    public void CopyRawFolderCopiesEachRawFile()
    {
        string folder = TestFiles.NewFolder();
        string data = Path.Combine(folder, "data");
        Directory.CreateDirectory(data);
        string first = MakeRaw(data, "first.raw");
        MakeRaw(data, "second.raw");

        var result = ProgramRunner.Run(folder, "-copy_folder", "-F" + data);

        // -copy_folder writes each copy next to its source as <name>_output.RAW.
        Assert.True(File.Exists(Path.Combine(data, "second_output.RAW")), result.Output);
        string copy = Path.Combine(data, "first_output.RAW");
        Assert.True(File.Exists(copy), result.Output);
        TestFiles.AssertSameSpectra(RawToSpectra(folder, first), RawToSpectra(folder, copy));
    }

    [Fact]
    public void SrfToMzmlWritesEachPeakList()
    {
        string folder = TestFiles.NewFolder();
        string srf = MakeSrf(folder);
        string mzml = Path.Combine(folder, "search.mzML");

        var result = ProgramRunner.Run(folder, "-from_srf", "-U" + srf, "-X" + mzml);

        Assert.True(File.Exists(mzml), result.Output);
        var spectra = TestFiles.ReadMzml(mzml);
        // Scan numbers come from the scan arguments of WriteDta (10 and 12), not from the entry
        // index.
        Assert.Equal([10, 12], spectra.Select(s => s.Scan));
        // The DTA mass is MH+, so m/z = (MH+ + (z - 1) proton) / z, here (1000.5 + one proton) /
        // 2.
        Assert.Equal((1000.5 + TestFiles.Proton) / 2, spectra[0].PrecursorMz, 1e-5);
        Assert.Equal([3], spectra[1].Charges);
        // These masses are exact binary fractions, so the float peaks compare equal as doubles.
        Assert.Equal([150.5, 250.25, 420.125], spectra[0].Mz);
        Assert.Equal([10.0, 20.0], spectra[1].Intensity);
    }

    [Fact]
    public void MzmlToSrfStoresTheMsMsSpectra()
    {
        string folder = TestFiles.NewFolder();
        string mzml = Path.Combine(folder, "in.mzML");
        TestFiles.WriteMzml(mzml, TestFiles.SampleSpectra());
        string srf = Path.Combine(folder, "out.srf");

        var result = ProgramRunner.Run(folder, "-to_srf", "-X" + mzml, "-U" + srf);

        Assert.True(File.Exists(srf), result.Output);
        var file = new UnifiedFile(srf, SRFFileMode.ReadFileMode);
        Assert.Equal(2, file.Header.Entries);
        Dta first = file.ReadDta(0);
        Dta second = file.ReadDta(1);
        file.FileClose();
        // The first MS/MS sample spectrum is scan 2 at +2.
        Assert.Equal((2, 2), (first.ScanNumber1, first.Charge));
        // MH+ = m/z * z - (z - 1) proton: 500.5 * 2 - one proton is about 999.992724.
        Assert.Equal(500.5 * 2 - TestFiles.Proton, first.Header.Mass, 1e-6);
        // Peak masses are stored as float, so the expected values are floats too.
        Assert.Equal([150.1f, 250.2f, 350.3f], first.Peaks.Select(p => p.Mass));
        Assert.Equal((3, 3), (second.ScanNumber1, second.Charge));
        // The intensities stay in peak order, not sorted by size.
        Assert.Equal([900f, 300f, 2100f, 50f], second.Peaks.Select(p => p.Intensity));
    }

    [Fact]
    public void CopySrfKeepsPeakListsResultsAndParameters()
    {
        string folder = TestFiles.NewFolder();
        string srf = MakeSrf(folder);
        string copy = Path.Combine(folder, "copy.srf");

        var result = ProgramRunner.Run(folder, "-copy_srf", "-U" + srf, "-N" + copy);

        Assert.True(File.Exists(copy), result.Output);
        var original = new UnifiedFile(srf, SRFFileMode.ReadFileMode);
        var copied = new UnifiedFile(copy, SRFFileMode.ReadFileMode);
        // Compare is expected to give false; date, time and computer fields are left out of it
        // because the copy is written later, and its report becomes the failure message.
        Assert.False(original.Compare(copied, CompareInformation.ExcludeDateTimeComputerInformation, out string report), report);
        Assert.True(copied.ReadParameters());
        Assert.Equal(3, copied.ParamsFile.Count);
        original.FileClose();
        copied.FileClose();
    }

    [Fact]
    public void CopySrfWithDtaDataLeavesTheResultsOut()
    {
        string folder = TestFiles.NewFolder();
        string srf = MakeSrf(folder);
        string copy = Path.Combine(folder, "dta_only.srf");

        var result = ProgramRunner.Run(folder, "-copy_srf", "-data_dta", "-U" + srf, "-N" + copy);

        Assert.True(File.Exists(copy), result.Output);
        var copied = new UnifiedFile(copy, SRFFileMode.ReadFileMode);
        Assert.NotNull(copied.ReadDta(0));
        // With -data_dta only peak lists are copied, so entry 0 has no search result.
        Assert.Null(copied.ReadOut(0));
        copied.FileClose();
    }

    [Fact]
    public void CopyParamsWritesTheStoredSearchParameters()
    {
        string folder = TestFiles.NewFolder();
        string srf = MakeSrf(folder);

        var result = ProgramRunner.Run(folder, "-copy_params", "-U" + srf);

        string paramsFile = Path.Combine(folder, "sequest.params");
        Assert.True(File.Exists(paramsFile), result.Output);
        Assert.Equal(["[SEQUEST]", "peptide_mass_tolerance = 1.5", "fragment_ion_tolerance = 1.0"], File.ReadAllLines(paramsFile));
    }

    [Fact]
    public void DtaFolderToMzmlJoinsTheChargesOfOneScan()
    {
        string folder = TestFiles.NewFolder();
        string dtas = Path.Combine(folder, "dtas");
        Directory.CreateDirectory(dtas);
        double mz = 600.3;
        // Both files give m/z 600.3: 1200.6 - one proton at +2 and 1800.9 - two protons at +3, so
        // they share one scan with charges [2, 3].
        TestFiles.WriteDta(Path.Combine(dtas, "run01.20.20.2.dta"), mz * 2 - TestFiles.Proton, 2, [200.5, 300.25], [40, 80]);
        TestFiles.WriteDta(Path.Combine(dtas, "run01.20.20.3.dta"), mz * 3 - 2 * TestFiles.Proton, 3, [200.5, 300.25], [40, 80]);
        // Scan 25 has a single charge and stays a spectrum of its own.
        TestFiles.WriteDta(Path.Combine(dtas, "run01.25.25.2.dta"), 1201.0, 2, [410.5], [7]);
        string mzml = Path.Combine(folder, "dtas.mzML");

        var result = ProgramRunner.Run(folder, "-from_dta", "-D" + dtas, "-X" + mzml);

        Assert.True(File.Exists(mzml), result.Output);
        var spectra = TestFiles.ReadMzml(mzml);
        Assert.Equal([20, 25], spectra.Select(s => s.Scan));
        Assert.Equal([2, 3], spectra[0].Charges);
        Assert.Equal(mz, spectra[0].PrecursorMz, 1e-5);
        Assert.Equal([200.5, 300.25], spectra[0].Mz);
        Assert.Equal([7.0], spectra[1].Intensity);
    }

    [Fact]
    public void MzmlToDtaWritesOneFilePerMsMsSpectrumAndCharge()
    {
        string folder = TestFiles.NewFolder();
        string mzml = Path.Combine(folder, "in.mzML");
        var spectra = TestFiles.SampleSpectra();
        // The empty list given for scan 4 leads to two files, at +2 and at +3, in the expected
        // names.
        spectra.Add(new Spectrum(4, 2, 450.0, [], [100.5], [10]));
        TestFiles.WriteMzml(mzml, spectra);
        string dtas = Path.Combine(folder, "dtas");

        var result = ProgramRunner.Run(folder, "-to_dta", "-X" + mzml, "-D" + dtas);

        Assert.True(Directory.Exists(dtas), result.Output);
        // Names are base.scan.scan.charge.dta; ordinal ordering keeps the comparison free of
        // culture rules.
        Assert.Equal(["in.2.2.2.dta", "in.3.3.3.dta", "in.4.4.2.dta", "in.4.4.3.dta"],
            Directory.GetFiles(dtas).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        string[] lines = File.ReadAllLines(Path.Combine(dtas, "in.2.2.2.dta"));
        // 999.992724 is 500.5 * 2 - one proton, written with six decimals.
        Assert.Equal("999.992724 2", lines[0]);
        // 150.1 stored as float prints as 150.100006 with six decimals.
        Assert.Equal("150.100006 500.00", lines[1]);
    }

    [Fact]
    public void DtaAndOutFilesToSrfStoresPeakListsAndResults()
    {
        string folder = TestFiles.NewFolder();
        string dtas = Path.Combine(folder, "dtaout");
        Directory.CreateDirectory(dtas);
        TestFiles.WriteDta(Path.Combine(dtas, "run01.30.30.2.dta"), 1199.6, 2, [300.5, 400.25, 500.125], [10, 20, 30]);
        TestFiles.WriteOut(Path.Combine(dtas, "run01.30.30.2.out"), 1199.6, 2, "PROT1", "K.PEPTIDER.A");
        TestFiles.WriteDta(Path.Combine(dtas, "run01.31.31.3.dta"), 1799.9, 3, [600.5], [5]);
        string srf = Path.Combine(folder, "dtaout.srf");

        var result = ProgramRunner.Run(folder, "-from_dtaout", "-D" + dtas, "-U" + srf);

        Assert.True(File.Exists(srf), result.Output);
        var file = new UnifiedFile(srf, SRFFileMode.ReadFileMode);
        Assert.Equal(2, file.Header.Entries);
        Dta dta = file.ReadDta(0);
        Out found = file.ReadOut(0);
        Out missing = file.ReadOut(1);
        Dta second = file.ReadDta(1);
        file.FileClose();
        Assert.Equal((30, 2, 1199.6), (dta.ScanNumber1, dta.Charge, dta.Header.Mass));
        Assert.Equal([300.5f, 400.25f, 500.125f], dta.Peaks.Select(p => p.Mass));
        // Sequence is a fixed-size char array, so the unused trailing NULs are trimmed.
        Assert.Equal("K.PEPTIDER.A", new string(found.PeptideList.Single().Sequence).TrimEnd('\0'));
        // Scan 31 has no .out file, so its entry has no search result.
        Assert.Null(missing);
        Assert.Equal(31, second.ScanNumber1);
    }

    [Fact]
    public void SrfToDtaAndOutGivesBackTheSrfsDtaAndOutFiles()
    {
        string folder = TestFiles.NewFolder();
        string srf = MakeSrf(folder);
        string dtas = Path.Combine(folder, "exported");

        var result = ProgramRunner.Run(folder, "-to_dtaout", "-U" + srf, "-D" + dtas);

        Assert.True(Directory.Exists(dtas), result.Output);
        Assert.Equal(["run01.10.10.2.dta", "run01.12.12.3.dta"], Directory.GetFiles(dtas, "*.dta").Select(Path.GetFileName).Order());
        Assert.Equal(["run01.10.10.2.out"], Directory.GetFiles(dtas, "*.out").Select(Path.GetFileName));
        // The MH+ of 1000.5 is written unchanged, with six decimals.
        Assert.Equal("1000.500000 2", File.ReadLines(Path.Combine(dtas, "run01.10.10.2.dta")).First());
        Assert.Contains("K.PEPTIDER.A", File.ReadAllText(Path.Combine(dtas, "run01.10.10.2.out")));
    }

    [Fact]
    public void RawToMzmlWritesTheGivenContactIntoTheMzml()
    {
        string folder = TestFiles.NewFolder();
        string raw = MakeRaw(folder);
        string mzml = Path.Combine(folder, "contact.mzML");

        // The contact values must each stay one argument despite the space.
        var result = ProgramRunner.Run(folder, "-to_mzml", "-R" + raw, "-X" + mzml, "-user", "Ada Lovelace", "-email", "ada@example.org");

        Assert.True(File.Exists(mzml), result.Output);
        string text = File.ReadAllText(mzml);
        Assert.Contains("value=\"Ada Lovelace\"", text);
        Assert.Contains("value=\"ada@example.org\"", text);
    }

    [Fact]
    public void RawToMzmlWritesTheChromatogramInsideTheRun()
    {
        string folder = TestFiles.NewFolder();
        string raw = MakeRaw(folder);
        string mzml = Path.Combine(folder, "tic.mzML");

        var result = ProgramRunner.Run(folder, "-to_mzml", "-R" + raw, "-X" + mzml, "-tic");

        Assert.True(File.Exists(mzml), result.Output);
        var document = new System.Xml.XmlDocument();
        document.Load(mzml);
        var ns = new System.Xml.XmlNamespaceManager(document.NameTable);
        ns.AddNamespace("m", "http://psi.hupo.org/ms/mzml");
        // Both paths start at run, so the chromatogram list must sit inside the run element next
        // to the spectrum list.
        Assert.NotNull(document.SelectSingleNode("/m:mzML/m:run/m:chromatogramList", ns));
        Assert.NotNull(document.SelectSingleNode("/m:mzML/m:run/m:spectrumList", ns));
    }

    [Fact]
    public void RawToMgfWritesTheMsMsScans()
    {
        string folder = TestFiles.NewFolder();
        string raw = MakeRaw(folder);
        string mgf = Path.Combine(folder, "sample.mgf");

        // With no output path the MGF is named after the RAW file and written beside it.
        var result = ProgramRunner.Run(folder, "-to_mgf", "-R" + raw);

        Assert.True(File.Exists(mgf), result.Output);
        string[] lines = File.ReadAllLines(mgf);
        Assert.Equal(2, lines.Count(l => l == "BEGIN IONS"));
        // PEPMASS is the precursor m/z of the two MS/MS scans, with six decimals.
        Assert.Equal(["PEPMASS=500.500000", "PEPMASS=612.750000"], lines.Where(l => l.StartsWith("PEPMASS=")));
        Assert.Equal(["SCANS=2", "SCANS=3"], lines.Where(l => l.StartsWith("SCANS=")));
        Assert.Contains("175.500000 900.0000", lines);
    }

    [Fact]
    public void HelpAndVersionPrintTheUsageAndVersion()
    {
        string folder = TestFiles.NewFolder();

        var help = ProgramRunner.Run(folder, "-H");
        var version = ProgramRunner.Run(folder, "-version");

        Assert.Equal(0, help.ExitCode);
        Assert.Contains("ConvertPSIFile usage: [options]", help.Output);
        Assert.Contains("-to_mgf", help.Output);
        Assert.Contains("-to_mzml ", help.Output);
        // The trailing spaces make each check match a whole option name only.
        Assert.DoesNotContain("-to_mzl ", help.Output);
        Assert.Equal(0, version.ExitCode);
        Assert.StartsWith("CreatePSIFile version ", version.Output);
        Assert.DoesNotContain("usage", version.Output);
    }

    [Fact]
    public void MissingRawFileIsReported()
    {
        string folder = TestFiles.NewFolder();
        string raw = Path.Combine(folder, "absent.raw");

        var result = ProgramRunner.Run(folder, "-to_mzml", "-R" + raw, "-X" + Path.Combine(folder, "out.mzML"));

        Assert.Contains($"The specified RAW file ({raw}) could not be found", result.Output);
        // A missing input must not leave an output file behind.
        Assert.False(File.Exists(Path.Combine(folder, "out.mzML")));
    }
}
