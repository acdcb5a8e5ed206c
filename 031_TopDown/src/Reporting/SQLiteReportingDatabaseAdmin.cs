/*
 * Defines the reporting database's schema and its upgrade steps on top of
 * DatabaseAdministrationBase, which can be built from a database path or an open connection. The
 * version key and the version 1.7 identify this schema. EnsureSchema creates one table per DTO,
 * then the core-information, data-file and proteoform-result tables through base helpers.
 * BeforeSchemaUpdate and Update receive the stored version, which is null when none is stored. In
 * that case Update reads rows from DbMetadata_OLD, a table that exists only after
 * BeforeSchemaUpdate has renamed the metadata table, so the two must run in that order. Later
 * steps rewrite characterization flags and rebuild the element, isotope and modification tables.
 */
using SQLite;
using TopDown.Biochemistry;
using TopDown.Dto;

namespace TopDown.Reporting;

public class SQLiteReportingDatabaseAdmin : DatabaseAdministrationBase
{
    /// <summary>
    /// Public static fields, so other code can read the key and version without an instance; the
    /// overrides below return these same values.
    /// </summary>
    public static string VersionKeyStatic = "reporting_version";
    /// <summary>
    /// The upgrade branches in Update compare the stored version against 1.3 and 1.6, both below
    /// this value.
    /// </summary>
    public static Version VersionStatic = new(1, 7);

    public SQLiteReportingDatabaseAdmin(string databasePath)
        : base(databasePath)
    {
    }

    public SQLiteReportingDatabaseAdmin(SQLiteConnection conn)
        : base(conn)
    {
    }

    public override string VersionKey => VersionKeyStatic;
    public override Version Version => VersionStatic;

    /// <summary>
    /// In sqlite-net, CreateTable creates a missing table and adds missing columns to an existing
    /// one, so this can run against an existing database as well as a new one.
    /// </summary>
    protected override void EnsureSchema(SQLiteConnection conn)
    {
        //Results
        conn.CreateTable<ResultSetDto>();
        conn.CreateTable<ResultParameterDto>();
        conn.CreateTable<DecoyScoreDto>();

        //Hits
        conn.CreateTable<MinimalHitDto>();
        conn.CreateTable<HitToSpectrumDto>();

        //Spectra
        conn.CreateTable<SpectrumDto>();
        conn.CreateTable<SpectrumDataArrayDto>();
        conn.CreateTable<ScanHeaderToSpectrumDto>();

        //Scores
        conn.CreateTable<ScoreTypeDto>();
        conn.CreateTable<ResultSetToScoreTypeDto>();
        conn.CreateTable<HitScoreDto>();

        //Confidences
        conn.CreateTable<LocalQualitativeConfidenceDto>();
        conn.CreateTable<GlobalQualitativeConfidenceDto>();

        //Matching Ions
        conn.CreateTable<MatchingIonDto>();

        //Factors
        conn.CreateTable<FactorDto>();
        conn.CreateTable<LevelDto>();
        conn.CreateTable<LevelToDataFileDto>();

        //Decoys
        conn.CreateTable<DecoyHitDto>();
            
        //Quant
        conn.CreateTable<QuantDataFileObservationDto>();
        conn.CreateTable<QuantNormalizationDto>();

        //other
        EnsureSchemaCoreInformation(conn);
        EnsureSchemaInstrumentDataFile(conn);
        EnsureSchemaProteoformResults(conn);
    }

    protected override void BeforeSchemaUpdate(SQLiteConnection conn, Version currentVersion)
    {
        // A null version means the database carries no version entry in the current layout.
        if (currentVersion == null)
        {
            // Renaming keeps the old metadata rows while EnsureBaseTables creates a fresh metadata
            // table; Update later copies the rows back. SQLite table names ignore case, so
            // DBMetadata_OLD and DbMetadata_OLD name the same table.
            conn.Execute("alter table DBMetadata rename to DBMetadata_OLD;");
            EnsureBaseTables(conn);
        }
    }

    protected override void Update(SQLiteConnection conn, Version currentVersion)
    {
        if (currentVersion == null)
        {
            // Copies the metadata saved by BeforeSchemaUpdate into the rebuilt table.
            conn.Execute("INSERT INTO DbMetadata (MetadataKey, Value) SELECT MetadataKey, Value FROM DbMetadata_OLD");

            // Modifications are keyed by the pair of set id and id, joined into one string such as
            // "3:17" so a single IN test can compare both columns. Rows pointing at modifications
            // with a null DiffAverage are removed here, before those modifications are deleted
            // below.
            conn.Execute(
                @"
                delete from ModificationRelationship
                where FirstModificationSetId || ':' || FirstModificationId IN
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                ) OR SecondModificationSetId || ':' || SecondModificationId IN
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                );");
            conn.Execute(
                @"
                delete from ModificationRolePairMap
                where ModificationSetId || ':' || ModificationId IN 
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                );");
            // Runs last, after both reference tables are cleared, so no relationship or role-map
            // row is left pointing at a deleted modification.
            conn.Execute("delete from Modification where DiffAverage is NULL;");
        }

        // Version's < operator treats a null left side as smaller than any version, so a database
        // with no stored version also runs this step and the 1.6 step.
        if (currentVersion < new Version(1, 3))
        {
            //different definition of cScore now baked into report, so for Hit.IsCharacterized table to reflect that we must update it
            try
            {
                // If the score type is missing, the null result throws when its Id is read. That
                // exception, or any failure of the update, is swallowed by the empty catch, and
                // the step is skipped.
                var cyralixCScore = conn.FindWithQuery<ScoreTypeDto>("select * from ScoreType where Keyword = 'cyralix_cScore'");
                // A hit counts as characterized when its cyralix_cScore is 40 or more; a hit
                // without that score gets NULL from the subquery.
                conn.Execute(@"
                    update Hit
                    set IsCharacterized =
                    (
                       select case when hs.Value >= 40 then 1 else 0 end as IsCharacterized
                       from Hit hx
                       inner join HitScore hs on hs.HitId = hx.Id and hs.ScoreTypeId = ?
                       where hx.Id = Hit.Id
                    );", cyralixCScore.Id);
            }
            catch{}
        }

        if (currentVersion < new Version(1, 6))
        { 
            // The three tables are dropped and recreated, so any earlier contents are replaced
            // entirely by the embedded core information.
            RemoveTable(conn, "Element");
            RemoveTable(conn, "Isotope");
            RemoveTable(conn, "Modification");

            conn.CreateTable<ElementDto>();
            conn.CreateTable<IsotopeDto>();
            conn.CreateTable<ModificationDto>();

            var coreInfoProvider = InMemoryCoreInformationProvider.CreateFromEmbedded();

            // Each element is inserted before its isotopes so they can carry its atomic number.
            // The false argument stops InsertAll from opening its own transaction.
            foreach (var element in coreInfoProvider.GetElements())
            {
                var elementDto = ElementDto.Wrap(element);
                conn.Insert(elementDto);
                conn.InsertAll(element.Isotopes.Select(x => IsotopeDto.Wrap(x, elementDto.AtomicNumber)), false);
            }
            conn.InsertAll(coreInfoProvider.GetModifications().Select(x => ModificationDto.Wrap(x)), false);
        }
    }
}
