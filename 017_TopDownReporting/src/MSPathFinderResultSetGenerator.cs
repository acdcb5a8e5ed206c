/*
 * Reads MSPathFinder result tables (tab-separated files whose names end in _IcTda.tsv) and turns
 * their rows into reporting data. GetAllEntryAccessions looks through every such file under the
 * input directory, in parallel or serially as the ParallelOptions allow. For each file it maps
 * header names to column indexes, keeps the rows that pass the matched-fragment and q-value
 * filter, and collects UniProt-style accessions from the ProteinName column into one shared
 * concurrent set. The private helpers do the rest: they read each result file's companion
 * matching-ions table into per-scan ion lists, turn the Modifications column into a proteoform
 * carrying PSI-MOD identifiers, read the score columns in the same order as the score type list,
 * parse the dynamic section of a modification file, and step back through scans to find one of a
 * given level.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Reporting.Statistics;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDown.ResultReport;

namespace TopDown.Reporting;

public class MSPathFinderResultSetGenerator
{
    private readonly DirectoryInfo _inputDirectoryInfo;
    private readonly DirectoryInfo _outputDirectoryInfo;
    private readonly ParallelOptions _po;
    private readonly ICoreInformationProvider _provider;
    private readonly Func<string, IInstrumentDataFileReader> _createFileReader;
    /// <summary>
    /// Used by HitPassesFilter: a row needs at least this many matched fragments (default 1) and a
    /// QValue no greater than _fdrCutoff (default 0.1).
    /// </summary>
    private readonly int _minimumMatchingFragments;
    private readonly double _fdrCutoff;
    private readonly bool _includeParameters;
    private const string ModificationSetId = "MSPathFinder";
    private const string ResultFileSuffix = "_IcTda.tsv";
    private const string ResultFileMatchingIonsSuffix = "_IcTda_matching_ions.tsv";
    /// <summary>
    /// Built once per instance; the pattern is not anchored, so group 1 captures the first
    /// accession-shaped text anywhere inside the ProteinName cell.
    /// </summary>
    private readonly Regex _uniprotRegex = new Regex(GetUniprotAccessionRegex());

    public MSPathFinderResultSetGenerator(
        DirectoryInfo inputDirectoryInfo,
        DirectoryInfo outputDirectoryInfo,
        ParallelOptions po,
        ICoreInformationProvider provider,
        Func<string, IInstrumentDataFileReader> createFileReader,
        int minimumMatchingFragments = 1,
        double fdrCutoff = 0.1,
        bool includeParameters = true)
    {
        _provider = provider;
        _includeParameters = includeParameters;
        _inputDirectoryInfo = inputDirectoryInfo;
        _outputDirectoryInfo = outputDirectoryInfo;
        _po = po;
        _createFileReader = createFileReader;
        _minimumMatchingFragments = minimumMatchingFragments;
        _fdrCutoff = fdrCutoff;
    }

    public async Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress)
    {
        // Subdirectories are searched too; companion files end in _IcTda_matching_ions.tsv, so
        // this pattern leaves them out.
        var fileInfos = _inputDirectoryInfo.GetFiles("*" + ResultFileSuffix, SearchOption.AllDirectories);

        // Used as a thread-safe set: accessions are the keys and the values stay null, so TryAdd
        // keeps one copy when several rows or parallel files give the same accession.
        var accessions = new ConcurrentDictionary<string, object>();

        // The progress callback reports finished files as a fraction of all files, so 3 of 12
        // gives 0.25; progress may be null.
        await TaskUtility.RunParallelOrSerialForEachAsync(fileInfos, _po, async (fileInfo, state) =>
        {
            // Cancellation is checked once per file, so a file that has already started is read to
            // its end.
            if (cancellationToken.IsCancellationRequested) { return; }

            Console.WriteLine("Process file: {0}", fileInfo.Name);

            var lines = await File.ReadAllLinesAsync(fileInfo.FullName);
            var headerMap = GetHeaderMap(lines[0]);

            for (var i = 1; i < lines.Length; i++)
            {
                var cells = lines[i].Split('\t');

                if (!HitPassesFilter(cells, headerMap))
                {
                    continue;
                }

                var line = cells;

                // Grab the protein_id from the sequence object
                var uniprotMatch = _uniprotRegex.Match(line[headerMap["ProteinName"]]);

                if (uniprotMatch.Success)
                {
                    accessions.TryAdd(uniprotMatch.Groups[1].Value, null);
                }
            }
        }, count => progress?.Report(count / (double)fileInfos.Length), cancellationToken);

        // Keys is a snapshot of the accessions collected across all files, in no set order.
        return accessions.Keys;
    }

    private class DynamicModification
    {
        public string Formula { get; set; }
        public string TargetAminoAcid { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The companion file name is the result file name without its extension plus
    /// _matching_ions.tsv, in the same folder; for example, run_IcTda.tsv gives
    /// run_IcTda_matching_ions.tsv. If that file is absent, the method returns an empty dictionary.
    /// </summary>
    private Dictionary<int, Collection<IMatchingIon>> GetMatchingIonsDictionary(FileInfo fileInfo)
    {
        var name = Path.GetFileNameWithoutExtension(fileInfo.Name);
        if (fileInfo.DirectoryName == null)
        {
            throw new TopDownException("File " + fileInfo.Name + " must have a directory.");
        }

        var matchingIonsFile = name + "_matching_ions.tsv";
        var matchingIonsFilePath = Path.Combine(fileInfo.DirectoryName, matchingIonsFile);

        var matchingIonsDictionary = new Dictionary<int, Collection<IMatchingIon>>();

        if (File.Exists(matchingIonsFilePath))
        {
            using var sr = new StreamReader(matchingIonsFilePath);
            // This first read uses up the header row, so the loop below starts on data.
            string line = sr.ReadLine();
            while ((line = sr.ReadLine()) != null)
            {
                var cells = line.Split('\t');
                // Columns are read by fixed position (0 scan, 1 charge, 2 theoretical m/z, 3
                // observed m/z, 5 series, 6 ordinal, 7 cleavage position), and column 4 is never
                // read; Convert parses with the current culture.
                var scanNum = Convert.ToInt32(cells[0]);
                var charge = Convert.ToInt32(cells[1]);
                var theoreticalMZ = Convert.ToDouble(cells[2]);
                var observedMZ = Convert.ToDouble(cells[3]);
                var series = cells[5];
                var ionOrdinal = Convert.ToInt32(cells[6]);
                var cleavagePos = Convert.ToInt32(cells[7]);

                // Any series letter not in the map throws, and that ends the reading of the whole
                // file.
                var ionType = GetIonTypeIdBySeriesName(series);

                var newPrsmMatchingIon = new MatchingIon(ionType, observedMZ, theoreticalMZ, charge, ionOrdinal, cleavagePos, false, null);
                if (matchingIonsDictionary.ContainsKey(scanNum))
                {
                    matchingIonsDictionary[scanNum].Add(newPrsmMatchingIon);
                }
                else
                {
                    matchingIonsDictionary.Add(scanNum, new Collection<IMatchingIon>());
                    matchingIonsDictionary[scanNum].Add(newPrsmMatchingIon);
                }
            }
        }

        return matchingIonsDictionary;
    }

    /// <summary>
    /// Maps each header cell to its column index; if two header cells have the same name,
    /// ToDictionary throws.
    /// </summary>
    private Dictionary<string, int> GetHeaderMap(string headerLine) => headerLine.Split('\t').Select((cell, index) => new { Cell = cell, Index = index }).ToDictionary(key => key.Cell, element => element.Index);

    /// <summary>
    /// For example, run_IcTda.tsv becomes run.raw; a name without the suffix returns the full path
    /// instead of just a name.
    /// </summary>
    private string GetInstrumentDataFileName(FileInfo fileInfo)
    {
        if (fileInfo.Name.EndsWith(ResultFileSuffix))
        {
            return fileInfo.Name.Replace(ResultFileSuffix, ".raw");
        }
        return fileInfo.FullName;
    }

    /// <summary>
    /// Listed in the same order as GetScores, so score i belongs to type i. The two numbers are the
    /// bad and good ends of the range; for the lower-is-better types the bad end (1E-08) is larger
    /// than the good end.
    /// </summary>
    private IScoreType[] GetScoreTypes()
    {
        return new IScoreType[]
        {
            new ScoreType("MatchedFragments", "Number of Matched Fragments", "mspathfinder_MatchedFragments", "n0", 1, 100, false, ScoreDirection.HigherIndicatesBestMatch),
            new ScoreType("Probability", "Probability", "mspathfinder_Probability", "g4", 0, 1, true, ScoreDirection.HigherIndicatesBestMatch),
            new ScoreType("SpecEValue", "SpecEValue", "mspathfinder_SpecEValue", "g2",1E-08, 1E-100, true, ScoreDirection.LowerIndicatesBestMatch),
            new ScoreType("Evalue", "Evalue", "mspathfinder_eValue", "g2", 1E-08, 1E-100, true, ScoreDirection.LowerIndicatesBestMatch),
            new ScoreType("PepQValue", "PepQValue", "mspathfinder_PepQValue", "g2", 0.1, 1E-100, true, ScoreDirection.LowerIndicatesBestMatch)
        };
    }

    /// <summary>
    /// Reads the five score columns in the order GetScoreTypes uses, passing 0.0 to GetSafe as the
    /// default for each.
    /// </summary>
    private double[] GetScores(string[] line, Dictionary<string, int> headerMap)
    {
        var scores = new[] {
            Utility.GetSafe(line[headerMap["#MatchedFragments"]], 0.0),
            Utility.GetSafe(line[headerMap["Probability"]], 0.0),
            Utility.GetSafe(line[headerMap["SpecEValue"]], 0.0),
            Utility.GetSafe(line[headerMap["EValue"]], 0.0),
            Utility.GetSafe(line[headerMap["PepQValue"]], 0.0)
        };
        return scores;
    }

    private IChemicalProteoform GetProteoform(string[] cells, Dictionary<string, int> headerMap)
    {
        // Proteoform Modifications
        var mods = cells[headerMap["Modifications"]].Replace("\"", string.Empty).Replace("\\", string.Empty).Split(',').ToList();

        IModificationIdentifier modificationIdentifier = null;

        // "Acetyl 0" becomes the N-terminal modification and is removed from the list so the
        // position loop below never sees it.
        if (mods.Any(x => x == "Acetyl 0"))
        {
            const int acetylPsiModAccession = 1458;
            modificationIdentifier =
                new ModificationIdentifier("PSI-MOD", acetylPsiModAccession);
            mods.RemoveAll(x => x == "Acetyl 0");
        }

        var modifications = new List<IIndexedModification>();

        var proteoform = new ChemicalProteoform(cells[headerMap["Sequence"]]) { NTerminalModification = modificationIdentifier };

        foreach (var mod in mods)
        {
            // Positions in the file start at 1, so 1 is subtracted: "Oxidation 12" goes on index
            // 11. Only Dehydro and Oxidation are added; any other name, or an empty entry, is
            // passed over.
            var modsSplit = mod.Split(' ');

            if (modsSplit[0] == "Dehydro")
            {
                const int dehydratePsiModAccession = 798;
                proteoform.AddModification(Convert.ToInt32(modsSplit[1]) - 1, new ModificationIdentifier("PSI-MOD", dehydratePsiModAccession));
            }
            else if (modsSplit[0] == "Oxidation")
            {
                const int oxidationPsiModAccession = 719;
                proteoform.AddModification(Convert.ToInt32(modsSplit[1]) - 1, new ModificationIdentifier("PSI-MOD", oxidationPsiModAccession));
            }
        }

        return proteoform;
    }

    // Based on MSpathFinder filtering
    private bool HitPassesFilter(string[] line, Dictionary<string, int> headerMap)
    {
        // Both values go through GetSafe with 0.0 as the default. A QValue equal to the cutoff
        // passes, for example 0.1 with the default cutoff.
        var numberOfMatchedFragments = Utility.GetSafe(line[headerMap["#MatchedFragments"]], 0.0);
        var qValue = Utility.GetSafe(line[headerMap["QValue"]], 0.0);

        if (numberOfMatchedFragments < _minimumMatchingFragments)
        {
            return false;
        }
        if (qValue > _fdrCutoff)
        {
            return false;
        }

        return true;
    }

    //
    // File is in the format:
    //
    //# Comment line: dynamic mods include a pound at the end
    //#Formula,TargetAA,Type,Location,Name
    //H1N1,*,Fix,AnyNTerm,iTRAQ8plex
    //OxConv,M, Dynamic,UntargettedResidue,Oxidation
    //
    private ICollection<DynamicModification> ParseModifications(string filePath)
    {
        // Lines before the first one containing "# Dynamic mods" (case-sensitive) are ignored.
        // After it, everything from the first '#' on is cut off, and blank remainders are skipped.
        var modifications = new List<DynamicModification>();

        var parsingDynamic = false;
        foreach (var line in File.ReadAllLines(filePath))
        {
            if (string.IsNullOrEmpty(line))
                continue;

            if (line.Contains("# Dynamic mods"))
            {
                parsingDynamic = true;
                continue;
            }

            if (!parsingDynamic)
                continue;

            var modsLine = line;

            if (modsLine.Contains("#"))
            {
                modsLine = modsLine.Substring(0, modsLine.IndexOf("#"));
            }

            if (string.IsNullOrWhiteSpace(modsLine))
                continue;

            // Empty fields are dropped before indexing, so ",," shifts the later fields left. A
            // line that leaves fewer than five fields throws IndexOutOfRangeException.
            var e = modsLine.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            modifications.Add(new DynamicModification
            {
                Formula = e[0].Trim(),
                TargetAminoAcid = e[1].Trim(),
                Type = e[2].Trim(),
                Location = e[3].Trim(),
                Name = e[4].Trim()
            });
        }

        return modifications;
    }

    /// <summary>
    /// The match is case-sensitive, so "B" or "Y" throw like any other unlisted name.
    /// </summary>
    private string GetIonTypeIdBySeriesName(string series)
    {
        switch (series)
        {
            case "b":
                return "B";
            case "y":
                return "Y";
            case "c":
                return "C";
            case "z":
                return "Zdot";
            case "a":
                return "A";
            case "x":
                return "X";
            default:
                throw new ArgumentOutOfRangeException("Ion Series Not Found");
        }
    }

    /// <summary>
    /// Unanchored, so the match can start in the middle of a longer protein name string.
    /// </summary>
    private static string GetUniprotAccessionRegex() => @"([OPQ][0-9][A-Z0-9]{3}[0-9]|[A-NR-Z][0-9][A-Z][A-Z0-9]{2}[0-9]{1,2})";

    //
    // If level is 1, it will look for the previous MS1 scan.
    // If level is 2+, it will search for previous MS[n - 1] scan (aka closest precursor)
    //
    private async Task<IScanInfo> FindPreviousScanInfoWithLevel(IInstrumentDataFileReader reader, int startIndex, int level)
    {
        // The search runs back to the first scan, which is included.
        for (int firstScanNumber = reader.FirstScanNumber, i = startIndex - 1; i >= firstScanNumber; i--)
        {
            // One scan is awaited per step, starting just before startIndex; the first scan whose
            // level equals the requested level is returned.
            var scanInfo = await reader.GetScanInfo(i);

            if (scanInfo.Level != level)
            {
                continue;
            }

            return scanInfo;
        }

        throw new TopDownException("Couldn't find previous scan.");
    }

    /// <summary>
    /// This is a substring test, so a name such as run_IcTda.tsv.bak is accepted too.
    /// </summary>
    public bool CanHandleResultFile(string resultFileName) => resultFileName.Contains(ResultFileSuffix);
}
