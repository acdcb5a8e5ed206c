/*
 * Checks the core helpers, each test class building its own small inputs so that every expected
 * value can be traced by hand. The reader tests use a scripted reader in which, going by their
 * asserts, scans 1 and 3 are MS1 at 1.0 and 2.0 minutes and scan 2 is an MS2 scan between them.
 * The other classes cover traces, filters, ion naming, modification hashes, interpolation,
 * partitioning and binary arrays.
 */
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Partitioners;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using Xunit;

namespace TopDown.Tests;

public class ReaderUtilityTests
{
    [Fact]
    public async Task ReaderUtility_ScansChromatogramsAveragingAndRetentionTime()
    {
        using var reader = new TestReader();
        var ms1 = new ScanFilterRules(1);

        // ScanFilterRules(1) admits MS1 only, so the MS2 scan 2 drops out and scans 1 and 3
        // remain.
        var infos = await reader.GetScanInfos(ms1).ToListAsync();
        Assert.Equal(new[] { 1, 3 }, infos.Select(i => i.ScanNumber));

        var centroids = await reader.GetCentroidScans(ms1).ToListAsync();
        var profiles = await reader.GetProfileScans().ToListAsync();
        Assert.Equal(2, centroids.Count);
        // Profile scans are read without a filter, so all three scans come back.
        Assert.Equal(3, profiles.Count);
        Assert.Equal(30, (await reader.GetCentroidScanInfo(1)).Spectrum.GetIntensity()[1]);

        var tic = await reader.GetTotalIonChromatogram(ms1);
        // Each MS1 scan totals 60, and the points sit at the retention times of scans 1 and 3.
        Assert.Equal(new[] { 60.0, 60.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 1.0, 2.0 }, tic.GetTimes());
        Assert.Equal(ChromatogramTraceType.TIC, tic.TraceType);

        var basePeak = await reader.GetBasePeakChromatogram(ms1);
        // The base peak takes each scan's largest intensity, 30 and 40, so the two scans differ
        // here even though their totals were equal.
        Assert.Equal(new[] { 30.0, 40.0 }, basePeak.GetIntensities());

        // Both ends of the m/z window count.
        var xic = await reader.GetSelectedIonChromatogram(new Range<double>(500, 600), ms1);
        Assert.Equal(new[] { 40.0, 50.0 }, xic.GetIntensities());

        // A time of 1.9 resolves to scan 3 at 2.0. A time of 0.2, earlier than any scan, resolves
        // to the first scan rather than failing.
        Assert.Equal(3, await reader.GetScanNumberFromRetentionTime(1.9));
        Assert.Equal(1, await reader.GetScanNumberFromRetentionTime(0.2));

        var averager = new TestAverager();
        var byScans = await reader.AverageProfile(averager, new[] { 1, 3 });
        // Scans are chosen here by number, not by a filter, so only scans 1 and 3 are averaged.
        Assert.Equal(new[] { 25.0, 20.0, 15.0 }, byScans.GetIntensity());

        // 1.0 to 2.0 min covers scans 1 to 3, the MS2 scan between them included.
        var byTime = await reader.AverageCentroid(averager, 1.0, 2.0);
        // Dividing by three rather than two shows that the MS2 scan took part. The result does not
        // terminate, so it is compared to nine decimals.
        Assert.Equal(55.0 / 3, byTime.GetIntensity()[0], 9);

        var extended = reader.GetReaderExtended(averager);
        var byFilter = await extended.AverageProfile(ms1);
        // Averaging by the MS1 filter selects the same scans 1 and 3 as byScans did, hence the
        // same first value of 25.
        Assert.Equal(25.0, byFilter.GetIntensity()[0]);

        var filters = await extended.GetScanFilters();
        // The three scans yield two distinct filters, so both MS1 scans share one filter.
        Assert.Equal(2, filters.Count);
    }

    [Fact]
    public async Task Chromatogram_OfScanWithoutRetentionTime_Throws()
    {
        using var reader = new TestReader();
        // Replaces scan 3's info with one that has only a scan number while keeping its spectrum,
        // so that scan has no retention time to chart.
        reader.Scans[3] = (new TestScanInfo { ScanNumber = 3 }, reader.Scans[3].Spectrum);

        // Called without a filter, so the altered scan 3 is among the scans charted.
        await Assert.ThrowsAsync<TopDownException>(() => reader.GetTotalIonChromatogram());
    }
}

public class TimeScanIntensityTests
{
    [Fact]
    public void Extensions_ApexWidthSliceAndArea()
    {
        var trace = new TimeScanIntensityData(new double[] { 0, 1, 2, 3, 4 }, new[] { 10, 11, 12, 13, 14 },
            new double[] { 1, 4, 10, 4, 1 }, ChromatogramTraceType.TIC);

        // The apex is the highest intensity, 10, found at time 2 (scan 12).
        Assert.Equal(2, trace.GetApexRetentionTime());
        Assert.Equal(10, trace.GetApexHeight());
        Assert.Equal(2, trace.GetFullWidthHalfMax());
        // Each step is 1 wide, so the area is (1+4)/2 + (4+10)/2 + (10+4)/2 + (4+1)/2 = 2.5 + 7 +
        // 7 + 2.5 = 19.
        Assert.Equal(19, trace.GetTrapezoidArea());

        // A pair of doubles slices by time and includes both ends, so 1.0 to 3.0 keeps scans 11 to
        // 13.
        var byTime = trace.GetSlice(1.0, 3.0);
        Assert.Equal(new[] { 11, 12, 13 }, byTime.GetScanNumbers());

        // A pair of ints slices by scan number, so scans 13 and 14 give intensities 4 and 1.
        var byScan = trace.GetSlice(13, 14);
        Assert.Equal(new double[] { 4, 1 }, byScan.GetIntensities());

        // A start index equal to the end index is rejected.
        Assert.Throws<ArgumentException>(() => trace.GetSliceByIndex(2, 2));
    }
}

public class ScanFilterTests
{
    [Fact]
    public void FilterText_AndMatching()
    {
        var reader = new TestReader();
        var ms2Info = reader.Scans[2].Info;
        // The filter is built from the MS2 scan's own info, so that scan must pass it.
        var filter = new ScanFilterRules(ms2Info);

        // FTMS, + and p follow from the scan's detector, polarity and peak data type; the second
        // filter below gives ITMS, - and c for IonTrap, negative mode and centroid.
        Assert.Equal("FTMS + p ESI Full ms2 600.0000@hcd30.00 [400.0000-2000.0000]", filter.WriteString());

        // A precursor 3 ppm away still matches the default 10 ppm tolerance; one at 601 does not.
        Assert.True(filter.PassesFilter(ms2Info));
        var near = new TestScanInfo { ScanNumber = 9, Level = 2, Precursors = new List<IScanPrecursor> { new TestPrecursor { FragmentationMethodId = "HCD", TargetMz = 600.0018, CollisionEnergy = 30 } } };
        var far = new TestScanInfo { ScanNumber = 9, Level = 2, Precursors = new List<IScanPrecursor> { new TestPrecursor { FragmentationMethodId = "HCD", TargetMz = 601, CollisionEnergy = 30 } } };
        Assert.True(filter.PassesFilter(near));
        Assert.False(filter.PassesFilter(far));

        // FilterScans returns the scans that fail.
        var failed = new ScanFilterRules(1).FilterScans(reader.Scans.Values.Select(s => s.Info).ToList());
        Assert.Equal(2, Assert.Single(failed).ScanNumber);

        // EThcD is written as two activations of one precursor: the last argument, 10, becomes the
        // etd energy and 25 the hcd energy. With no mass range given, neither Full nor a range is
        // written.
        var ethcd = new ScanFilterRules(2, DetectionType.IonTrap, isNegativeMode: true, peakDataType: PeakDataType.Centroid,
            precursors: new List<IScanFilterPrecursor> { new ScanFilterPrecursor("EThcD", 500, 25, 10) });
        Assert.Equal("ITMS - c ESI ms2 500.0000@etd10.00 500.0000@hcd25.00", ethcd.WriteString());
    }
}

public class IonTypeTests
{
    [Fact]
    public void IonTypes_AndFragmentationMethods()
    {
        var b = new IonType("B", "b", IonPair.BY, Terminus.N, 1.007276, 1.00794, "", "");
        var zDot = new IonType("Z.", "zd", IonPair.CZ, Terminus.C, -15.0, -15.1, "", "NH2");

        Assert.Equal(1.007276, b.GetMass(MassType.Monoisotopic));
        Assert.Equal(-15.1, zDot.GetMass(MassType.Average));
        // The name is the second constructor string with the ion number put after its first
        // character: z, then 12, then d.
        Assert.Equal("z12d", ProteomicsUtility.GetFragmentIonName(zDot, 12));
        // This differs from b in the second name, pair, terminus and masses and still compares
        // equal to it.
        Assert.Equal(new IonType("B", "x", IonPair.AX, Terminus.C, 0, 0, "", ""), b);

        // EThcD counts as both electron-based and collision-based, while ETD is not
        // collision-based.
        Assert.True(FragmentationMethod.IsElectronBasedFragmentation(FragmentationMethod.EThcD));
        Assert.True(FragmentationMethod.IsCollisionBasedFragmentation(FragmentationMethod.EThcD));
        Assert.True(FragmentationMethod.IsReactionBasedFragmentation(FragmentationMethod.UVPD6));
        Assert.False(FragmentationMethod.IsCollisionBasedFragmentation(FragmentationMethod.ETD));
        // Index 7 in a sequence of 10, counted from the C terminus, gives 10 - 7 = 3.
        Assert.Equal(3, ProteomicsUtility.ConvertSequenceIndexToIonNumber(7, 10, Terminus.C));
    }
}

public class ModificationHashTests
{
    /// <summary>
    /// Knows only H, C and O, enough to parse C2H2O, and ignores fixedIsotopeNumber. An unknown
    /// atomic number throws from Single, and an unknown symbol throws from the dictionary indexer.
    /// </summary>
    class Elements : IElementProvider
    {
        readonly Dictionary<string, IElement> _elements = new()
        {
            ["H"] = new Element(1, "H", "Hydrogen", new IIsotope[] { new Isotope(1.00782503207, 0, 0.999885), new Isotope(2.0141017778, 1, 0.000115) }),
            ["C"] = new Element(6, "C", "Carbon", new IIsotope[] { new Isotope(12, 6, 0.9893), new Isotope(13.0033548378, 7, 0.0107) }),
            ["O"] = new Element(8, "O", "Oxygen", new IIsotope[] { new Isotope(15.99491461956, 8, 0.99757), new Isotope(16.9991317, 9, 0.00038), new Isotope(17.999161, 10, 0.00205) }),
        };

        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null) => _elements.Values.Single(e => e.AtomicNumber == atomicNumber);
        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null) => _elements[symbol.ToString()];
        public IEnumerable<IElement> GetElements() => _elements.Values;
    }

    [Fact]
    public void ModificationHash_RoundTrip_IncludingCustomFormula()
    {
        var elements = new Elements();
        var acetyl = ChemicalFormula.ParseString("C2H2O".AsSpan(), elements);

        var mods = new IIndexedModificationIdentifier[]
        {
            new IndexedModificationIdentifier(new CustomFormulaModification(acetyl), 0),
            new IndexedModificationIdentifier(new ModificationIdentifier("RESID", 51), 5),
            new IndexedModificationIdentifier(new CustomMassModification(15.9949), 3),
        };

        var hash = ProteomicsUtility.CreateHashFromModifications(mods);
        // Entries are ordered by index (0, 3, 5), not by input order (0, 5, 3), and joined by '|'
        // as set:value@index. Custom formulas and masses use CustomFormula and CustomMass as their
        // set.
        Assert.Equal("CustomFormula:C2H2O@0|CustomMass:15.9949@3|RESID:51@5", hash);

        // The element provider is needed here to rebuild the formula from its text.
        var back = ProteomicsUtility.CreateModificationsFromHash(hash, elements).ToList();
        Assert.Equal(new[] { 0, 3, 5 }, back.Select(m => m.Index));
        Assert.Equal(new[] { "CustomFormula", "CustomMass", "RESID" }, back.Select(m => m.ModificationSetId));
        Assert.True(back[0].TryGetModification(out var formulaMod));
        Assert.Equal(acetyl.GetMass(MassType.Monoisotopic), formulaMod.GetDeltaMass(MassType.Monoisotopic), 6);
        Assert.Equal(51, back[2].ModificationId);
        // Hashing the parsed list gives back the same string, so the format survives a full round
        // trip.
        Assert.Equal(hash, ProteomicsUtility.CreateHashFromModifications(back));

        // An empty hash yields an empty sequence, and this overload takes no element provider.
        Assert.Empty(ProteomicsUtility.CreateModificationsFromHash(""));
    }

    [Fact]
    public void ProFormaString_KeepsTheDecimalsOfACustomMass()
    {
        var proteoform = new TopDown.Proteomics.ChemicalProteoform("PEPTIDE");
        proteoform.AddModification(3, new CustomMassModification(15.9949));

        // The mass keeps all four decimals and gets an explicit plus sign. Index 3 places it after
        // T, the fourth residue.
        Assert.Equal("PEPT[+15.9949]IDE", proteoform.GetProFormaString());
    }
}

public class MathUtilityTests
{
    [Fact]
    public void Interpolation_AndQuadraticVertex()
    {
        Assert.Equal(5, MathUtility.LinearInterpolationToFindX(5, 0, 0, 10, 10));
        // The points (1,3) and (2,5) have slope 2, so x = 3 gives 3 + 2·2 = 7.
        Assert.Equal(7, MathUtility.LinearInterpolationToFindY(3, 1, 3, 2, 5));
        // The returned function uses the same line, so x = 4 gives 3 + 2·3 = 9.
        Assert.Equal(9, MathUtility.LinearInterpolationToFindY(1, 3, 2, 5)(4));

        // The points (99,6), (100,5) and (101,6) fit y = (x-100)² + 5 = x² - 200x + 10005, so b =
        // -200, c = 10005 and the vertex is (100, 5).
        var fit = MathUtility.FitQuadraticAndFindVertex(99, 100, 101, 6, 5, 6);
        Assert.Equal(100, fit.vertexX, 9);
        Assert.Equal(5, fit.vertexY, 9);
        Assert.Equal(-200, fit.b, 6);
        Assert.Equal(10005, fit.c, 6);

        // FirstWithMax returns the element, not its key.
        Assert.Equal("b", new[] { "a", "b", "c" }.FirstWithMax(s => s == "b" ? 2.0 : 1.0));
        // Each pair is a value and its weight: (1·1 + 3·3) / (1 + 3) = 10 / 4 = 2.5.
        Assert.Equal(2.5, new[] { (1.0, 1.0), (3.0, 3.0) }.WeightedAverage(p => p.Item1, p => p.Item2));
    }
}

public class PartitionerTests
{
    [Fact]
    public void Greedy_AndTrimming()
    {
        // A key joins the current partition when it lies within 1.0 of that partition's last
        // member, which assumes the input is already ordered.
        var greedy = new GreedyPartitioner<double>((partition, key) => key - partition[^1] <= 1.0);
        var groups = greedy.PartitionOrderedEnumerable(new[] { 1.0, 1.5, 2.2, 5.0, 5.5, 9.0 });
        // 1.0, 1.5 and 2.2 chain with steps of 0.5 and 0.7. Then 5.0, 2.8 past 2.2, starts a group
        // with 5.5, and 9.0 stands alone, giving sizes 3, 2 and 1.
        Assert.Equal(new[] { 3, 2, 1 }, groups.Select(g => g.Count));

        Assert.Equal(2, greedy.PartitionOrderedArray((a, b) => b - a <= 2, x => x > 0, new[] { 1.0, 2.0, 3.0, 4.0, -1.0 }).Length);

        // Each group is regrown around its highest-keyed member: 5 takes 6 and 4, leaving 1 alone.
        var trimming = new TrimmingPartitioner<double>(new GreedyPartitioner<double>((p, k) => true), x => -Math.Abs(x - 5), (a, b) => Math.Abs(a - b) <= 1);
        var trimmed = trimming.PartitionOrderedEnumerable(new[] { 1.0, 4.0, 5.0, 6.0 });
        Assert.Equal(new[] { 3, 1 }, trimmed.Select(g => g.Count));
        // The regrown group begins with its seed 5, not with the smallest value.
        Assert.Equal(5.0, trimmed[0][0]);

        // The constructor accepts a null grouping function, but partitioning with it then throws
        // TopDownException.
        var empty = new GreedyPartitioner<int>(null);
        Assert.Throws<TopDownException>(() => empty.PartitionOrderedEnumerable(new[] { 1 }));
    }
}

public class BinaryArrayTests
{
    [Fact]
    public void BinarySpectrumAndChromatogram_HoldArrays()
    {
        var mz = new double[] { 100.5, 200.25 };
        var bytes = mz.SelectMany(BitConverter.GetBytes).ToArray();

        var spectrum = new BinarySpectrum { PeakDataType = PeakDataType.Centroid };
        // AddDataArray returns the array it stores; without a compression argument, it records
        // NoCompression.
        var array = spectrum.AddDataArray(DataArrayType.Mz, BinaryDataType.Float64, bytes, mz.Length);
        Assert.Same(array, Assert.Single(spectrum.DataArrays));
        Assert.Equal(BinaryDataCompressionType.NoCompression, array.CompressionType);
        // Data holds the given bytes unchanged, so the second double starts at byte offset 8.
        Assert.Equal(200.25, BitConverter.ToDouble(array.Data, 8));

        var chromatogram = new BinaryChromatogram(ChromatogramTraceType.BasePeak);
        chromatogram.AddDataArray(DataArrayType.Time, BinaryDataType.Float32, new byte[8], 2, BinaryDataCompressionType.Zlib);
        chromatogram.AddDataArray(DataArrayType.Intensity, BinaryDataType.Float32, new byte[8], 2, BinaryDataCompressionType.Zlib);
        // Arrays keep their insertion order, and ArrayLength is the element count (2), not the
        // byte count (8).
        Assert.Equal(new[] { DataArrayType.Time, DataArrayType.Intensity }, chromatogram.DataArrays.Select(a => a.DataArrayType));
        Assert.All(chromatogram.DataArrays, a => Assert.Equal(2, a.ArrayLength));
    }
}
