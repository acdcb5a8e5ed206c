/*
 * Writes a search's results into the reporting SQLite database inside one transaction. The
 * constructor opens the transaction, Commit ends it, and Dispose closes the connection. Callers
 * can store metadata and nested parameter groups. LoadFdrResults then registers the instrument
 * data files and an optional factor and level design. For each FDR result it stores a result set
 * with its score types, decoy scores, decoy hits and target hits grouped by result file. Each
 * target hit is converted by the generator, inserted, then linked to its precursor and fragment
 * spectra, matching ions, scores and qualitative confidences. Score-type and spectrum ids are
 * cached across all results so shared rows are written once. Readers are reopened from the
 * name-to-path map that LoadDataFiles fills.
 */
using SQLite;
using TopDown.Dto;
using TopDown.NamingConvention;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.ResultReport;
using TopDown.Results;

namespace TopDown.Reporting;

public class SQLiteReportingLoader : IReportingLoader, IDisposable
{
    public static string MetadataGroupName = "Metadata";

    private readonly SQLiteConnection _conn;

    /// <summary>
    /// Maps a data file's bare name to the full path it was loaded from; spectra loading needs this
    /// to reopen a reader for a hit's file.
    /// </summary>
    private readonly Dictionary<string, string> _dataFilePaths = new Dictionary<string, string>();

    public SQLiteReportingLoader(string databasePath)
        : this(new SQLiteConnection(databasePath, true))
    {
    }

    public SQLiteReportingLoader(SQLiteConnection conn)
    {
        _conn = conn;
        // The transaction stays open across every Load call. Nothing is kept unless Commit is
        // called, because SQLite discards an uncommitted transaction when the connection closes.
        _conn.BeginTransaction();
    }

    public void LoadMetadata(string key, string value)
    {
        // Metadata shares the result-parameter table with parameter groups, told apart by the
        // group name MetadataGroupName.
        _conn.Insert(ResultParameterDto.Wrap(MetadataGroupName, key, value));
    }

    /// <summary>
    /// Walks the parameter tree depth-first. Each object's pairs are stored under its own Name,
    /// then any children are loaded the same way. Children that are not ParametersBase are dropped
    /// by OfType, and a null child list ends that branch.
    /// </summary>
    public void LoadParameters(params ParametersBase[] parameters)
    {
        foreach (var item in parameters)
        {
            foreach (var kvp in item.GetAllParameters())
            {
                _conn.Insert(ResultParameterDto.Wrap(item.Name, kvp.Key, kvp.Value));
            }

            var children = item.GetChildParameters()?.OfType<ParametersBase>().ToArray();
            if(children != null)
                LoadParameters(children);
        }
    }

    public async Task LoadFdrResults(IEnumerable<IFdrResult> fdrResults, IEnumerable<string> dataFilePaths, Func<string, Task<IInstrumentDataFileReader>> createFileReader, InstrumentFileSetInfo? fileSet, IAverager? averager, ICentroider? centroider, IResultSetGenerator generator, bool loadSpectra = true)
    {
        // Data files are loaded first because every hit and decoy resolves its data-file name to a
        // database id through this dictionary.
        var dataFiles = await LoadDataFiles(dataFilePaths, createFileReader);
           
        if(fileSet != null && fileSet.HasVariableFields)
        {
            var map = new Dictionary<FileInfo, int>();

            foreach (var pair in dataFiles)
                map.Add(fileSet.FileInfos.Single(x => x.Name == pair.Key), pair.Value.InstrumentDataFileId);

            AddFactorsAndLevels(fileSet, map);
        }

        // Maps a key built from the file id and scan list to a stored spectrum id. It is shared
        // across all results, so hits built from the same scans link to one spectrum row.
        var spectraCache = new Dictionary<string, int>();
        // Maps a score keyword to its ScoreType row id; a keyword seen in an earlier result set
        // reuses that id.
        var scoreTypesDictionary = new Dictionary<string, int>();

        foreach (var fdrResult in fdrResults)
        {
            var scoreTypes = fdrResult.ResultSet.ScoreTypes;
            // Must run before LoadResultSet and LoadHitScores, which look up ids by keyword and
            // would throw on an unmapped keyword.
            LoadAndMapScoreTypes(scoreTypes, scoreTypesDictionary);

            var resultSetId = LoadResultSet(fdrResult.ResultSet, scoreTypesDictionary);

            if (fdrResult.DecoyScores != null)
            {
                foreach (var decoyResult in fdrResult.DecoyScores)
                    _conn.Insert(DecoyScoreDto.Wrap(decoyResult, resultSetId));
            }

            if (fdrResult.DecoyWrappers != null)
            {
                foreach (var decoyResult in fdrResult.DecoyWrappers)
                {
                    var hitHash = decoyResult.HitHash;
                    // A hit naming a file that was not loaded throws, and the open transaction is
                    // then never committed by this method.
                    if (!dataFiles.ContainsKey(hitHash.DataFileName))
                        throw new TopDownException($"Can't find file ({hitHash.DataFileName}) for hit.");

                    var instrumentDataFileId = dataFiles[hitHash.DataFileName].InstrumentDataFileId;

                    var decoyDto = DecoyHitDto.Wrap(hitHash, resultSetId, instrumentDataFileId, hitHash.ChemicalProteoformId);

                    _conn.Insert(decoyDto);
                }
            }

            if (fdrResult.Wrappers != null)
            {
                // Hits are grouped by result file and taken in name order, so the generator
                // converts one result file at a time.
                var fileGroups = fdrResult.Wrappers.GroupBy(x => x.HitHash.ResultFileName).OrderBy(x => x.Key);

                foreach (var group in fileGroups)
                {
                    Console.WriteLine("Loading: " + group.Key);

                    var extendedInfo = await generator.ConvertWrappersToHits(group.Key, group);

                    foreach (var hitInfo in extendedInfo)
                    {
                        var hitHash = hitInfo.HitHash;

                        if (!dataFiles.ContainsKey(hitHash.DataFileName))
                            throw new TopDownException($"Can't find file ({hitHash.DataFileName}) for hit.");

                        var dataFileLoadState = dataFiles[hitHash.DataFileName];

                        var fileId = dataFileLoadState.InstrumentDataFileId;

                        // Sets ExternalId on the confidences that LoadQualitativeConfidences later
                        // stores, so it must come before that call.
                        SetExternalIds(hitInfo.QualitativeConfidences, hitHash);

                        //Create hit
                        var minimalHitDto = MinimalHitDto.Wrap(hitInfo, hitHash.IsCharacterized, resultSetId, fileId, hitHash.ChemicalProteoformId);
                        // The spectrum, ion, score and confidence rows below use minimalHitDto.Id
                        // as read after this insert.
                        _conn.Insert(minimalHitDto);

                        //Load spectra and map them to the Hit
                        await LoadSpectraAndMapToHit(createFileReader, spectraCache, hitInfo, dataFileLoadState,
                            minimalHitDto, loadSpectra, averager, centroider);

                        //Load matching ions
                        LoadMatchingIons(hitInfo, minimalHitDto.Id);

                        //Load scores and score mappings
                        LoadHitScores(scoreTypesDictionary, scoreTypes, hitInfo, minimalHitDto);

                        //Load qualitative confidences
                        LoadQualitativeConfidences(hitInfo, minimalHitDto);
                    }
                }
            }
        }
    }

    private void AddFactorsAndLevels(InstrumentFileSetInfo fileSet, Dictionary<FileInfo, int> map)
    {
        // Factors are numbered in header order; with headers "Condition" and "Replicate" they get
        // Level 1 and Level 2.
        var globalLevel = 1;
        if (fileSet.VariableFieldHeaders == null)
            throw new TopDownException("Must have variable headers.");

        foreach (var varHeader in fileSet.VariableFieldHeaders)
        {
            var factorDto = new FactorDto
            {
                Name = varHeader.Name,
                Description = varHeader.Name,
                Level = globalLevel++,
                Active = true
            };

            _conn.Insert(factorDto);

            // Each possible value becomes a level, taken in sorted order. Each file mapped to that
            // value gets a link row, and map[fileInfo] throws if that file is not among the loaded
            // data files.
            foreach (var valInfo in varHeader.PossibleValues.OrderBy(x => x.Value))
            {
                var levelDto = new LevelDto()
                {
                    FactorId = factorDto.Id,
                    Name = valInfo.Value,
                    Active = true
                };

                _conn.Insert(levelDto);

                foreach (var fileInfo in valInfo.DataFileMappings)
                {
                    _conn.Insert(LevelToDataFileDto.Wrap(map[fileInfo], levelDto.Id));
                }
            }
        }
    }

    private async Task<Dictionary<string, InstrumentDataFileLoadState>> LoadDataFiles(IEnumerable<string> dataFilePaths, Func<string, Task<IInstrumentDataFileReader>> createFileReader)
    {
        var dataFileLoader = new SQLiteInstrumentDataFileLoader(_conn);

        // Keys are bare file names, so two paths ending in the same file name make Add throw. When
        // either argument is null, the result stays empty and any hit then fails its file lookup.
        var dataFiles = new Dictionary<string, InstrumentDataFileLoadState>();

        if (dataFilePaths != null && createFileReader != null)
        {
            foreach (var dataFilePath in dataFilePaths)
            {
                var instrumentDataFile = new InstrumentDataFileDto
                {
                    Name = Path.GetFileName(dataFilePath),
                    FilePath = dataFilePath,
                    CreationDate = DateTime.Now,
                    Creator = "OBNEBEX"
                };

                var dataFileLoadState =
                    await dataFileLoader.LoadInstrumentDataFile(instrumentDataFile, async () =>
                    {
                        return await Task.FromResult(await createFileReader(dataFilePath));
                    });

                dataFiles.Add(instrumentDataFile.Name, dataFileLoadState);
                // Written only after the dictionary Add succeeds, so every entry here matches a
                // key in the returned dictionary.
                _dataFilePaths[instrumentDataFile.Name] = dataFilePath;
            }
        }

        return dataFiles;
    }

    private int LoadResultSet(IResultSet resultSet, Dictionary<string, int> scoreTypesDictionary)
    {
        var resultSetDto = ResultSetDto.Wrap(resultSet);
        _conn.Insert(resultSetDto);

        //metadata
        if (resultSet.Parameters != null)
        {
            foreach (var param in resultSet.Parameters)
                _conn.Insert(ResultParameterDto.Wrap(param, resultSetDto.Id));
        }

        //score types
        //but first map them to the integer Ids from the table
        var scoreTypes = resultSet.ScoreTypes;

        // ScoreVisibilityFlags is indexed in step with ScoreTypes. The default flag is true only
        // at DefaultScoreIndex, so with three types and index 1 the flags written are false, true,
        // false.
        for (var i = 0; i < scoreTypes.Count; i++)
        {
            _conn.Insert(ResultSetToScoreTypeDto.Wrap(resultSetDto.Id,
                scoreTypesDictionary[scoreTypes[i].Keyword],
                resultSet.DefaultScoreIndex == i, resultSet.ScoreVisibilityFlags[i]));
        }
        return resultSetDto.Id;
    }

    private void LoadAndMapScoreTypes(IList<IScoreType> scoreTypes, Dictionary<string, int> dictionary)
    {
        for (var i = 0; i < scoreTypes.Count; i++)
        {
            // Only keywords not yet in the dictionary are inserted; repeats within or across
            // result sets reuse the existing id.
            if (!dictionary.ContainsKey(scoreTypes[i].Keyword))
            {
                var scoreTypeDto = ScoreTypeDto.Wrap(scoreTypes[i]);
                _conn.Insert(scoreTypeDto);
                dictionary.Add(scoreTypes[i].Keyword, scoreTypeDto.Id);
            }
        }
    }

    /// <summary>
    /// The hit level (ChemicalProteoform) and the Proteoform level get the biological proteoform id, the
    /// Isoform and ProteinEntry levels theirs; other confidences keep theirs unchanged.
    /// </summary>
    private void SetExternalIds(ICollection<IQualitativeConfidence> confidences, IHitHash state)
    {
        foreach (var qualConf in confidences)
        {
            if (qualConf.AggregationLevel == AggregationLevel.Proteoform || qualConf.AggregationLevel == AggregationLevel.ChemicalProteoform)
            {
                qualConf.ExternalId = state.BiologicalProteoformId;
            }
            else if (qualConf.AggregationLevel == AggregationLevel.Isoform)
            {
                qualConf.ExternalId = state.IsoformId;
            }
            else if (qualConf.AggregationLevel == AggregationLevel.ProteinEntry)
            {
                qualConf.ExternalId = state.EntryId;
            }
        }
    }

    private async Task LoadSpectraAndMapToHit(Func<string, Task<IInstrumentDataFileReader>> createFileReader, Dictionary<string,int> spectraCache, 
        IHitExtendedInfo minimalHit,
        InstrumentDataFileLoadState state, MinimalHitDto minimalHitDto, 
        bool loadSpectra, IAverager? averager, ICentroider? centroider)
    {
        // A new file reader is created for every hit, from the full path of the hit's data file.
        var spectrumIds = await FindAndLoadSpectra(minimalHit, spectraCache, state, await createFileReader(_dataFilePaths[minimalHit.HitHash.DataFileName]), loadSpectra, averager, centroider);

        // A null result means the factory returned no reader, and the hit is then left with no
        // spectrum links.
        if (spectrumIds != null)
        {
            foreach (var spectrumId in spectrumIds)
            {
                _conn.Insert(HitToSpectrumDto.Wrap(minimalHitDto.Id, spectrumId));
            }
        }
    }

    /// <summary>
    /// Precursor scans become one level 1 spectrum and fragment scans one level 2 spectrum, so a
    /// hit gets at most two ids. A scan set already in the cache reuses its id; otherwise the
    /// spectrum row, its scan-header links and, if requested, its data are written and the id is
    /// cached. Detection type comes from the first scan of the set.
    /// </summary>
    private async Task<ICollection<int>> FindAndLoadSpectra(IHitExtendedInfo minimalHit, Dictionary<string,int> spectra, InstrumentDataFileLoadState dataFileLoadState, IInstrumentDataFileReader? fileReader, bool loadSpectra, IAverager? averager, ICentroider? centroider)
    {
        if (fileReader == null)
            return null;

        var result = new List<int>();

        if (minimalHit.PrecursorScanNumbers != null && minimalHit.PrecursorScanNumbers.Count > 0)
        {
            var spectrumHashCode = GetSpectrumHashCode(dataFileLoadState.InstrumentDataFileId, minimalHit.PrecursorScanNumbers);

            if(spectra.ContainsKey(spectrumHashCode))
                result.Add(spectra[spectrumHashCode]);
            else
            {
                var scanInfo = await fileReader.GetScanInfo(minimalHit.PrecursorScanNumbers.First());

                var spectrum = new SpectrumDto
                {
                    Level = 1,
                    DetectionType = scanInfo.DetectionType,
                    PeakDataType = PeakDataType.Centroid
                };
                _conn.Insert(spectrum);
                result.Add(spectrum.Id);

                LoadScanHeaderMappings(minimalHit.PrecursorScanNumbers, dataFileLoadState, spectrum);

                if (loadSpectra)
                {
                    await LoadSpectralData(spectrum.Id, minimalHit.PrecursorScanNumbers, fileReader, averager, centroider);
                }

                spectra.Add(spectrumHashCode, spectrum.Id);
            }
        }

        if (minimalHit.FragmentScanNumbers != null && minimalHit.FragmentScanNumbers.Count > 0)
        {
            var spectrumHash = GetSpectrumHashCode(dataFileLoadState.InstrumentDataFileId, minimalHit.FragmentScanNumbers);

            if(spectra.ContainsKey(spectrumHash))
                result.Add(spectra[spectrumHash]);
            else
            {
                var scanInfo = await fileReader.GetScanInfo(minimalHit.FragmentScanNumbers.First());

                // Only a non-null empty precursor list throws. A null list passes and leaves
                // FragmentationMethodId null.
                if (scanInfo.Precursors?.Count == 0)
                    throw new TopDownException($"Can't find fragmentation method for scan {scanInfo.ScanNumber}.");
                var fragmentationMethodId = scanInfo.Precursors?.First().FragmentationMethodId;
                var spectrum = new SpectrumDto
                {
                    Level = 2,
                    FragmentationMethodId = fragmentationMethodId,
                    DetectionType = scanInfo.DetectionType,
                    PeakDataType = PeakDataType.Centroid
                };
                _conn.Insert(spectrum);
                result.Add(spectrum.Id);

                LoadScanHeaderMappings(minimalHit.FragmentScanNumbers, dataFileLoadState, spectrum);

                if (loadSpectra)
                {
                    await LoadSpectralData(spectrum.Id, minimalHit.FragmentScanNumbers, fileReader, averager, centroider);
                }

                spectra.Add(spectrumHash, spectrum.Id);
            }
        }

        return result;
    }

    /// <summary>
    /// The key keeps scan order, so file 4 with scans 120,121 gives "4:120,121", which differs from
    /// "4:121,120".
    /// </summary>
    private string GetSpectrumHashCode(int dataFileId, ICollection<int> scans)
    {
        return $"{dataFileId}:{string.Join(",", scans)}";
    }

    private void LoadScanHeaderMappings(ICollection<int> scanNumbers, InstrumentDataFileLoadState dataFileLoadState,
        SpectrumDto spectrum)
    {
        foreach (var scanNumber in scanNumbers)
        {
            // ScanNumberMapping turns a scan number into its scan-header row id; a scan missing
            // from it throws.
            _conn.Insert(ScanHeaderToSpectrumDto.Wrap(dataFileLoadState.ScanNumberMapping[scanNumber], spectrum.Id));
        }
    }

        
    /// <summary>
    /// First averages the profile scans and centroids the result. If the reader throws
    /// NoProfileSpectrumException, it reads each scan's centroids concurrently and averages those
    /// instead. The data is stored uncompressed, one row per binary array.
    /// </summary>
    private async Task LoadSpectralData(int spectrumId, ICollection<int> scanNumbers, IInstrumentDataFileReader? fileReader, IAverager? averager, ICentroider? centroider)
    {
        // Both are required because the averager is used on either path and the centroider on the
        // profile path.
        if(averager == null || centroider == null)
            throw new TopDownException("Can't produce spectra will NULL Averager and/or Centroider.");

        IMzSpectrum spectralData;

        try
        {
            var avgProfile = await fileReader.GetReaderExtended(averager).AverageProfile(scanNumbers);
            spectralData = centroider.CalculateCentroidData(avgProfile);
        }
        catch (NoProfileSpectrumException)
        {
            var centroids = await Task.WhenAll(scanNumbers.Select(async x =>
                await fileReader.GetCentroidScanData(x)));

            spectralData = averager.Average(centroids);
        }

        var binarySpectrum = BinarySpectrumUtility.CreateBinarySpectrum(spectralData, mzMLCompressionModes.Not);

        foreach (var array in binarySpectrum.DataArrays)
        {
            _conn.Insert(SpectrumDataArrayDto.Wrap(spectrumId, array));
        }
    }

    private void LoadMatchingIons(IHitExtendedInfo minimalHit, int hitId)
    {
        if (minimalHit.MatchingFragmentIons != null)
        {
            foreach (var matchedIon in minimalHit.MatchingFragmentIons)
            {
                _conn.Insert(MatchingIonDto.Wrap(matchedIon, hitId));
            }
        }
    }

    private void LoadHitScores(Dictionary<string, int> scoreTypesDictionary, IList<IScoreType> scoreTypes,
        IHitExtendedInfo minimalHit, MinimalHitDto minimalHitDto)
    {
        var scores = minimalHit.Scores;
        // scores[i] belongs to scoreTypes[i]; the keyword maps it to the ScoreType row id.
        for (var i = 0; i < scores.Length; i++)
        {
            _conn.Insert(HitScoreDto.Wrap(minimalHitDto.Id, scoreTypesDictionary[scoreTypes[i].Keyword], scores[i]));
        }
    }

    private void LoadQualitativeConfidences(IHitExtendedInfo wrapper, MinimalHitDto minimalHitDto)
    {
        foreach (var qualConf in wrapper.QualitativeConfidences)
        {
            // ReportDatabaseCreatorUtility.IsGlobal decides whether a confidence goes to the
            // global table or the local table; both are keyed by the hit id.
            if (!ReportDatabaseCreatorUtility.IsGlobal(qualConf))
            {
                _conn.Insert(LocalQualitativeConfidenceDto.Wrap(qualConf, minimalHitDto.Id));
            }
            else
            {
                _conn.Insert(GlobalQualitativeConfidenceDto.Wrap(qualConf, minimalHitDto.Id));
            }
        }
    }

    public void Commit()
    {
        // Ends the transaction begun in the constructor, making every row written so far
        // permanent.
        _conn?.Commit();
    }

    public void Dispose()
    {
        // Closing without Commit leaves the transaction uncommitted, so SQLite discards all rows
        // loaded since construction.
        _conn?.Dispose();
    }
}
