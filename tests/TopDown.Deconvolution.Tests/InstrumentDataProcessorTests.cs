/*
 * Runs InstrumentDataProcessor end to end on an in-memory four-scan file built from one known
 * sequence, then reads the result back from a SQLite .pds project in a temp folder for each test.
 * The MS1 spectra hold the singly protonated precursor, and the fragment spectra its singly
 * protonated terminal fragments. The data file and the ion types are stored before Process runs,
 * because saved hits refer to them. The test expects one saved target whose hits include the known
 * sequence, plus a progress report of 50.
 */
using System.IO;
using TopDown.Database;
using TopDown.Database.SQLite;
using TopDown.Digestion;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.Deconvolution.Tests;

/// <summary>
/// The older processing path (028): a spectrum file crawled by 032's SimpleCrawler, searched by the
/// BasicSearchRunner and saved into a .pds project.
/// </summary>
public class InstrumentDataProcessorTests : IDisposable
{
    // Short enough that its singly charged precursor lies inside the test reader's m/z range (200-2000).
    private const string Known = "PEPTIDEKPEPTIDEK";
    private const double Proton = 1.007276466;
    private static readonly ICoreInformationProvider Provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
    /// <summary>
    /// A fresh GUID-named path for each test instance, so runs never share a project file.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "idp-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// xUnit builds a new instance for each test, so each test creates and later deletes its own
    /// folder.
    /// </summary>
    public InstrumentDataProcessorTests() => Directory.CreateDirectory(_folder);

    public void Dispose()
    {
        // An IOException is swallowed, so a folder that is still in use is left behind rather than
        // failing the test.
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Peaks sampled in a narrow window around each m/z only, so the spectrum stays small.
    /// </summary>
    private static (double[] Mz, double[] Intensity) Sparse(IEnumerable<double> mzs, double height)
    {
        // Each m/z gets a 0.1 m/z window at 0.001 steps, 101 points. Sorting first keeps the
        // joined arrays in ascending m/z as long as the windows do not overlap.
        var parts = mzs.OrderBy(m => m).Select(m => Spectra.Gaussians(m - 0.05, m + 0.05, 0.001, 0.005, (m, height))).ToList();
        return (parts.SelectMany(p => p.Mz).ToArray(), parts.SelectMany(p => p.Intensity).ToArray());
    }

    [Fact]
    public void Process_CrawlsSearchesAndSavesTheKnownProteoformsHitIntoThePds()
    {
        var proteoform = new ChemicalProteoform(Known);
        var fragmentation = TheoreticalFragmentation.CreateFromProteoform(proteoform, Provider.GetIonTypesByFragmentationMethodId("HCD"), Provider, includeInternalFragments: false);
        // Only terminal fragments are kept, each singly protonated, with duplicate m/z values
        // removed.
        var fragmentMzs = fragmentation.TheoreticalChemicalFragments.Where(f => f.NamedFragments.Any(n => n.IsTerminalFragment))
            .Select(f => f.GetMass(MassType.Monoisotopic) + Proton).Distinct().ToList();
        // The precursor m/z is the candidate's monoisotopic mass plus one proton.
        var precursorMz = CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, Provider).GetMass(MassType.Monoisotopic) + Proton;

        var reader = new TestReader();
        // A ±5 m/z window at 0.001 steps, 10001 points, around the precursor.
        var ms1 = Spectra.Gaussians(precursorMz - 5, precursorMz + 5, 0.001, 0.005, (precursorMz, 500));
        var ms2 = Sparse(fragmentMzs, 80);
        // The scans carrying the fragment spectrum and the precursor m/z sit at 1.05 and 1.10,
        // between precursor-only scans at 1.00 and 1.15.
        reader.Add(1, 1, 1.00, ms1.Mz, ms1.Intensity);
        reader.Add(2, 2, 1.05, ms2.Mz, ms2.Intensity, precursorMz);
        reader.Add(3, 2, 1.10, ms2.Mz, ms2.Intensity, precursorMz);
        reader.Add(4, 1, 1.15, ms1.Mz, ms1.Intensity);
        var dataFile = reader.CreateDataFile();

        var factory = SQLiteRepositoryFactory.Create("project", Path.Combine(_folder, "project.pds"));
        using (var repository = factory.GetDataRepository(true))
        {
            // Committed before processing, because the processor saves against this data file.
            repository.BulkInsertDataFile(dataFile);
            repository.Commit();
        }
        // The project's ion type table, which the saved matching fragments reference.
        using (var organization = factory.GetOrganizationRepository(true))
        {
            ((ICoreInformationRepository)organization).LoadIonTypes(Provider.GetIonTypes().Select(x => new IonType(x)).ToList());
            organization.Commit();
        }

        // Every aim is SinglyChargedAim, matching the singly charged peaks. The two fragment scans
        // are 0.05 apart, inside the 0.5 retention tolerance, and share one precursor m/z.
        var crawler = new SimpleCrawler(new CrawlerParameters
        {
            Averager = new Averager(),
            PrecursorGroupTolerance = 0.1,
            RetentionTimeToleranceInMin = 0.5,
            PrecursorHiResAim = new SinglyChargedAim(),
            PrecursorLoResAim = new SinglyChargedAim(),
            FragmentHiResAim = new SinglyChargedAim(),
        }, new DataReductionParameters
        {
            MinimumPrecursorCount = 1,
            MinimumFragmentCount = 2,
            MaxNumberPrecursorCuttoff = 10,
            TopNSmall = 100,
            WindowSizeSmall = 100,
            TopNLarge = 100,
            WindowSizeLarge = 100,
        }, new ParallelOptions { MaxDegreeOfParallelism = 1 });
        var isoform = new ProteinIsoform("P00001-1", new ProteinEntry("P00001", "GENE1", "protein 1"), "isoform 1", Known);
        // Candidates come from a one-isoform database holding the known sequence, expanded at a
        // tolerance of 10.
        var candidates = new CandidateProteoformExpander(new CandidateIsoformSequenceGenerator(Provider, new[] { isoform }, new CandidateIsoformSequenceGenerator.Parameters()),
            Provider, new CandidateProteoformExpander.Parameters(Tolerance.Create(10)));
        // The processor sums every target's decoy aggregates, which only a decoy search gives.
        var parameters = SearchParameters.GetDefaultSearchParameters();
        parameters.RunDecoySearch = true;
        var runner = new BasicSearchRunner(parameters, Provider, candidates, (LambdaModel)LambdaModel.CreateFromCurrentVersion(Provider));
        var processor = new InstrumentDataProcessor(crawler, runner);
        var progress = new List<int>();
        // Every progress report is recorded so the final assertion can look for the crawl's 50.
        processor.ProgressUpdated += (_, e) => progress.Add(e.Progress);

        processor.Process(() => reader, dataFile, factory, null);

        Assert.Null(((ITargetCreator)crawler).Exception);
        // The repository's GetTargetsForDataFile always answers empty, so the saved targets are read whole.
        using var read = (NHibernateDataRepository)factory.GetDataRepository();
        // Exactly one target is saved, covering both fragment scans.
        var target = Assert.Single(read.GetTargets().ToList());
        var hits = read.GetHits(target.Id).SelectMany(c => c.Hits).ToList();
        Assert.Contains(hits, h => h.Proteoform.Proteoform.Sequence == Known);
        // The finished crawl is half of the combined progress.
        Assert.Contains(50, progress);
    }
}
