/*
 * Applies version-dependent changes to a report database through NHibernate stateless sessions,
 * using native SQL instead of mapped entities. BeforeSchemaUpdate and Update each take the stored
 * version. The first can drop an obsolete table. The second runs the 1.0.6 data step only when the
 * stored version is older, then always refreshes database statistics. Each step opens its own
 * stateless session and transaction from the shared session factory, so no state carries over
 * between calls. Every statement goes through ExecuteSqlCommand, which either rethrows a failure,
 * leaving that step's transaction uncommitted, or swallows it so the remaining statements still
 * run and commit.
 */
namespace TopDown.Database
{
    using System;
    using System.Linq;

    using NHibernate;

    /// <summary>
    /// Its only state is the session factory, and every call works in a fresh stateless session.
    /// The outcome of calling a method twice therefore depends only on what the SQL does against
    /// rows that already exist.
    /// </summary>
    internal class NHibernateReportUpdater
    {
        /// <summary>
        /// Shared by every step. Each method opens and disposes its own stateless session from it,
        /// so no session or connection is held between calls.
        /// </summary>
        private readonly ISessionFactory _sessionFactory;

        /// <summary>
        /// Only stores the factory and opens nothing. A null factory would surface only when a step
        /// first calls OpenStatelessSession on it.
        /// </summary>
        public NHibernateReportUpdater(ISessionFactory sessionFactory)
        {
            this._sessionFactory = sessionFactory;
        }

        /// <summary>
        /// System.Version compares Major, Minor, Build and Revision in turn, and unset parts count
        /// as -1. So 0.9.5 and 0.12 are below 1.0 and cause the drop, while 1.0, 1.0.0 and 1.1 do
        /// not.
        /// </summary>
        public void BeforeSchemaUpdate(Version currentVersion)
        {
            // RemoveTable uses "if exists" and swallows errors, so a second run with the same old
            // version just finds nothing to drop.
            if (currentVersion < new Version(1, 0))
            {
                this.RemoveTable("PdsMetadata");
            }
        }

        /// <summary>
        /// Because unset Version parts count as -1, a two-part 1.0 is below 1.0.6, and so are 1.0.5
        /// and 0.9; all of these run the 1.0.6 step. 1.0.6 and 1.1 skip it. Statistics are
        /// refreshed on every call, whatever the versions are.
        /// </summary>
        public void Update(Version currentVersion, Version targetVersion)
        {
            if (currentVersion < new Version(1, 0, 6))
            {
                this.VersionTo106();
            }

            // Runs after the data step, so the statistics include any rows that step just changed.
            this.AnalyzeDatabase();
        }

        /// <summary>
        /// The 1.0.6 data step runs in one stateless session and one transaction, so all of its
        /// effects are persisted at the single commit at the end, or none are. The four score-type
        /// updates and the two flag updates pass no ignoreExceptions flag. If any of them fails,
        /// the exception leaves the using blocks before Commit, and NHibernate rolls back an
        /// uncommitted transaction when it is disposed. Every insert after them swallows its own
        /// error, and the step moves on.
        /// </summary>
        private void VersionTo106()
        {
            // A stateless session has no first-level cache or change tracking, so each native
            // statement below goes straight to the database.
            using (var statelessSession = this._sessionFactory.OpenStatelessSession())
            {
                // Inserts whose errors are swallowed still belong to this transaction, and the
                // caller sees no exception from them, so they do not stop the commit below.
                using (var tx = statelessSession.BeginTransaction())
                {
                    // Each update touches only rows whose Keyword matches exactly; a keyword that
                    // ScoreType does not contain updates zero rows and raises no error. IsLogScale
                    // is written as 1 or 0. The negLog row's range of 4 to 100 is the negative
                    // base-10 logarithm of the pScore row's range of 1e-4 to 1e-100: -log10(1e-4)
                    // = 4 and -log10(1e-100) = 100.
                    ExecuteSqlCommand(statelessSession, "update ScoreType set Format = 'g2', BadValueRange = 1e-4, GoodValueRange = 1e-100, IsLogScale = 1 where Keyword = 'cyralix_pScore';");
                    ExecuteSqlCommand(statelessSession, "update ScoreType set Format = 'g4', BadValueRange = 4, GoodValueRange = 100, IsLogScale = 0 where Keyword = 'cyralix_negLog_pScore';");
                    ExecuteSqlCommand(statelessSession, "update ScoreType set Format = 'g2', BadValueRange = 1e-8, GoodValueRange = 1e-100, IsLogScale = 1 where Keyword = 'cyralix_eValue';");
                    ExecuteSqlCommand(statelessSession, "update ScoreType set Format = 'g4', BadValueRange = 0, GoodValueRange = 40, IsLogScale = 0 where Keyword = 'cyralix_cScore';");

                    // The correlated subquery evaluates the comparison against each row's own
                    // score type. IsDefault therefore becomes true only for rows linked to
                    // cyralix_pScore and false for all others. A row whose ScoreTypeId matches no
                    // ScoreType gets NULL, because the subquery returns no row. Repeating the
                    // statement yields the same values.
                    ExecuteSqlCommand(statelessSession, "update ResultSetToScoreType set IsDefault = (select Keyword = 'cyralix_pScore' from ScoreType t where t.Id = ResultSetToScoreType.ScoreTypeId);");
                    // Follows the pattern of the line above. Every linked row is made visible
                    // except those of the cyralix_negLog_pScore type. A NULL Keyword or an
                    // unmatched ScoreTypeId leaves NULL, because != against NULL yields NULL.
                    ExecuteSqlCommand(statelessSession, "update ResultSetToScoreType set IsVisible = (select Keyword != 'cyralix_negLog_pScore' from ScoreType t where t.Id = ResultSetToScoreType.ScoreTypeId);");

                    // result parameters
                    // crawler
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12827', 'Crawler', 'PrecursorGroupTolerance', '0.1', NULL);",
                        true);
                    // These rows are inserted positionally, with no column list, so the five
                    // values must match ResultParameter's column order: an id, a section, a
                    // parameter name, a text value, and NULL in the column that the SELECT-based
                    // inserts further down fill with a ResultSet Id. The ids are fixed literals.
                    // If the table rejects a row, for example because the id already exists,
                    // passing true swallows the error and the remaining inserts still run.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12828', 'Crawler', 'RetentionTimeToleranceInMin', '2', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12829', 'Crawler', 'NozzleSkimmerTimeWindowInMin', '0.5', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12830', 'Crawler', 'NozzleSkimmerWindowOverlapRatio', '0.5', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12831', 'Crawler', 'IsLoPrecursor', 'false', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12832', 'Crawler', 'FragmentationMethodIdOverride', '', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12833', 'Crawler', 'ShouldPartitionPrecursors', 'true', NULL);",
                        true);

                    // deconvolution
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12834', 'Data Reduction', 'MinimumPrecursorChargeState', '1', NULL);",
                        true);
                    // Data Reduction rows use the same five-value layout. Tolerances such as
                    // '10ppm' are stored with their unit as part of the text value, not as a
                    // number.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12835', 'Data Reduction', 'MinimumMultiplexing', '0.1', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12836', 'Data Reduction', 'AbsoluteMinimumFragmentIntensity', '100', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12837', 'Data Reduction', 'RemoveLowMZInterferences', 'True', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12838', 'Data Reduction', 'LowInterferenceTolerance', '10ppm', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12839', 'Data Reduction', 'WindowSizeSmall', '100', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12840', 'Data Reduction', 'WindowSizeLarge', '100', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12841', 'Data Reduction', 'TopNSmall', '3', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12842', 'Data Reduction', 'TopNLarge', '5', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12843', 'Data Reduction', 'MinimumFragmentCount', '4', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12844', 'Data Reduction', 'MinimumPrecursorCount', '0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12845', 'Data Reduction', 'MaxNumberPrecursorCuttoff', '10', NULL);",
                        true);

                    // xtract/decon2ls
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12846', 'Xtract', 'AddRemainderAfterwards', 'true', NULL);",
                        true);
                    // Xtract rows use the same layout. Every value is text, including numbers such
                    // as '30' and '200.0' and the word 'true'.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12847', 'Xtract', 'EndCharge', '30', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12848', 'Xtract', 'StartMass', '200.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12849', 'Xtract', 'EndMass', '2000.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12850', 'Xtract', 'ThresholdSN', '3.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12851', 'Xtract', 'ResolutionAt400', '100000', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12852', 'Xtract', 'RemainderThreshold', '20', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12853', 'Xtract', 'MinimumFit', '60', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12854', 'Xtract', 'AnalyzerType', 'Analyzer_FT', NULL);",
                        true);

                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12855', 'Xtract', 'AddRemainderAfterwards', 'true', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12856', 'Xtract', 'EndCharge', '30', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12857', 'Xtract', 'StartMass', '200.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12858', 'Xtract', 'EndMass', '2000.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12859', 'Xtract', 'ThresholdSN', '3.0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12860', 'Xtract', 'ResolutionAt400', '100000', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12861', 'Xtract', 'RemainderThreshold', '20', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12862', 'Xtract', 'MinimumFit', '60', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12863', 'Xtract', 'AnalyzerType', 'Analyzer_FT', NULL);",
                        true);

                    // The score cutoff rows come in search and display pairs for each measure, and
                    // both halves of each pair get the same value here: 1 for the probability and
                    // expected-value pairs, 0 for the lambda and hit-parsimony pairs.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12864', 'Score Cutoffs', 'ProbabilitySearchCutoff', '1', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12865', 'Score Cutoffs', 'ProbabilityDisplayCutoff', '1', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12866', 'Score Cutoffs', 'ExpectedValueSearchCutoff', '1', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12867', 'Score Cutoffs', 'ExpectedValueDisplayCutoff', '1', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12868', 'Score Cutoffs', 'LambdaSearchCutoff', '0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12869', 'Score Cutoffs', 'LambdaDisplayCutoff', '0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12870', 'Score Cutoffs', 'HitParsimonySearchCutoff', '0', NULL);",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" VALUES('12871', 'Score Cutoffs', 'HitParsimonyDisplayCutoff', '0', NULL);",
                        true);

                    // From here on, each row belongs to a named result set. INSERT ... SELECT
                    // writes the Id of every ResultSet whose Name matches into the last column and
                    // leaves the section column NULL. If no result set matches, zero rows are
                    // inserted and no error is raised. If several match, each gets a row with the
                    // same literal id, and any error that causes is swallowed.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12872', NULL, 'precursor_window_tolerance', '200Da', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12873', NULL, 'biomarker_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12874', NULL, 'fragment_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12875', NULL, 'delta_m', 'true', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12876', NULL, 'absolute_mass', 'true', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12877', NULL, 'biomarker', 'false', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12878', NULL, 'max_hits', '1', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12879', NULL, 'max_p_score', '1', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12880', NULL, 'biomarker_max_p_score', '1', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12881', NULL, 'rank_by_c_score', 'false', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12882', NULL, 'psi_mod_list', '', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12883', NULL, 'psi_mod_list_type', 'Exclusive', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12884', NULL, 'fixed_modifications', '', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12885', NULL, 'terminal_modifications', '1458', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12886', NULL, 'fixed_terminal_modifications', '', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12887', NULL, 'biomarker_include_ptms', 'false', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12888', NULL, 'maximum_fragment_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12889', NULL, 'maximum_precursor_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12890', NULL, 'run_decoy_search', 'true', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12891', NULL, 'maximum_ptms_per_isoform', '11', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12892', NULL, 'maximum_ptms_per_proteoform', '4', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12893', NULL, 'maximum_snps_per_isoform', '2', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12894', NULL, 'maximum_snps_per_proteoform', '1', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12895', NULL, 'minimum_matching_fragments', '1', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12896', NULL, 'maximum_mass_to_search', '70000', Id FROM ResultSet WHERE Name = 'Find Unexpected Modifications'",
                        true);

                    // Tight Absolute Mass gets the same parameter names and values as the set
                    // above, except for a precursor window of '2.2Da' instead of '200Da' and
                    // delta_m set to 'false'.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12897', NULL, 'precursor_window_tolerance', '2.2Da', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12898', NULL, 'biomarker_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12899', NULL, 'fragment_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12900', NULL, 'delta_m', 'false', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12901', NULL, 'absolute_mass', 'true', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12902', NULL, 'biomarker', 'false', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12903', NULL, 'max_hits', '1', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12904', NULL, 'max_p_score', '1', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12905', NULL, 'biomarker_max_p_score', '1', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12906', NULL, 'rank_by_c_score', 'false', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12907', NULL, 'psi_mod_list', '', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12908', NULL, 'psi_mod_list_type', 'Exclusive', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12909', NULL, 'fixed_modifications', '', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12910', NULL, 'terminal_modifications', '1458', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12911', NULL, 'fixed_terminal_modifications', '', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12912', NULL, 'biomarker_include_ptms', 'false', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12913', NULL, 'maximum_fragment_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12914', NULL, 'maximum_precursor_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12915', NULL, 'run_decoy_search', 'true', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12916', NULL, 'maximum_ptms_per_isoform', '11', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12917', NULL, 'maximum_ptms_per_proteoform', '4', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12918', NULL, 'maximum_snps_per_isoform', '2', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12919', NULL, 'maximum_snps_per_proteoform', '1', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12920', NULL, 'minimum_matching_fragments', '1', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12921', NULL, 'maximum_mass_to_search', '70000', Id FROM ResultSet WHERE Name = 'Tight Absolute Mass'",
                        true);

                    // BioMarker again uses the same names. It turns biomarker on and delta_m and
                    // absolute_mass off, widens the precursor window to '100000Da', and sets all
                    // four PTM and SNP limits to '0'. Its remaining values match the two sets
                    // above.
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12922', NULL, 'precursor_window_tolerance', '100000Da', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12923', NULL, 'biomarker_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12924', NULL, 'fragment_tolerance', '10ppm', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12925', NULL, 'delta_m', 'false', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12926', NULL, 'absolute_mass', 'false', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '12927', NULL, 'biomarker', 'true', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132613', NULL, 'max_hits', '1', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132614', NULL, 'max_p_score', '1', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132615', NULL, 'biomarker_max_p_score', '1', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132616', NULL, 'rank_by_c_score', 'false', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132617', NULL, 'psi_mod_list', '', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132618', NULL, 'psi_mod_list_type', 'Exclusive', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132619', NULL, 'fixed_modifications', '', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132620', NULL, 'terminal_modifications', '1458', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132621', NULL, 'fixed_terminal_modifications', '', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132622', NULL, 'biomarker_include_ptms', 'false', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132623', NULL, 'maximum_fragment_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132624', NULL, 'maximum_precursor_isotope_offsets', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132625', NULL, 'run_decoy_search', 'true', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132626', NULL, 'maximum_ptms_per_isoform', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132627', NULL, 'maximum_ptms_per_proteoform', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132628', NULL, 'maximum_snps_per_isoform', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132629', NULL, 'maximum_snps_per_proteoform', '0', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132630', NULL, 'minimum_matching_fragments', '1', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);
                    ExecuteSqlCommand(
                        statelessSession,
                        @"INSERT INTO ""ResultParameter"" SELECT '132631', NULL, 'maximum_mass_to_search', '70000', Id FROM ResultSet WHERE Name = 'BioMarker'",
                        true);

                    // Commits the score-type and flag updates together with every insert that
                    // succeeded. An insert whose error was swallowed leaves no record here beyond
                    // the row it did not add.
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Runs one native SQL statement and discards the affected-row count. With ignoreExceptions
        /// false, the default, any exception propagates to the caller. With true, every exception
        /// is swallowed, whatever its cause, and the caller cannot tell whether the statement took
        /// effect.
        /// </summary>
        private static void ExecuteSqlCommand(IStatelessSession statelessSession, string sql, bool ignoreExceptions = false)
        {
            try
            {
                // CreateSQLQuery builds a native query, so the text goes to the database as
                // written, with no HQL translation or entity mapping. ExecuteUpdate then runs it
                // as a non-query.
                var command = statelessSession.CreateSQLQuery(sql);
                command.ExecuteUpdate();
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace intact, so
                // callers see the actual database error rather than a wrapper.
                if (!ignoreExceptions)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one Reference&lt;T&gt; per value that Enum.GetValues returns for T. T has no
        /// enum constraint, so a non-enum type argument makes Enum.GetValues throw
        /// ArgumentException before any insert happens. Each insert goes through the given
        /// stateless session at once, inside whatever transaction the caller has opened on it.
        /// </summary>
        private void LoadEnum<T>(IStatelessSession statelessSession)
        {
            // Enum.GetValues returns an untyped Array, and the foreach with an explicit T casts
            // each boxed element to T.
            foreach (T type in Enum.GetValues(typeof(T)))
            {
                // What the row stores for each value is decided by the Reference<T> constructor
                // and its mapping, not by this loop.
                statelessSession.Insert(new Reference<T>(type));
            }
        }

        /// <summary>
        /// Drops the named table in its own session and transaction. The name is written into the
        /// SQL text exactly as given, so it must already be a valid identifier for the database.
        /// </summary>
        private void RemoveTable(string name)
        {
            using (var statelessSession = this._sessionFactory.OpenStatelessSession())
            {
                using (var tx = statelessSession.BeginTransaction())
                {
                    // "if exists" makes an absent table a no-op. Passing true also swallows any
                    // other failure, such as a name the database cannot parse.
                    ExecuteSqlCommand(statelessSession, $"drop table if exists {name}", true);

                    // Commit runs even when the drop failed silently, so the call gives no sign of
                    // whether a table was removed.
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Renames a table in its own session and transaction, with both names written into the SQL
        /// as given.
        /// </summary>
        private void RenameTable(string oldName, string newName)
        {
            using (var statelessSession = this._sessionFactory.OpenStatelessSession())
            {
                using (var tx = statelessSession.BeginTransaction())
                {
                    // Errors are swallowed. If oldName does not exist or newName is already taken,
                    // the call still returns normally and commits.
                    ExecuteSqlCommand(statelessSession, $"alter table {oldName} rename to {newName}", true);

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Runs ANALYZE so the database can refresh the statistics its query planner uses. Unlike
        /// the other helpers, this call passes no ignoreExceptions flag, so a failure escapes
        /// Update before Commit, and the transaction is rolled back when it is disposed.
        /// </summary>
        private void AnalyzeDatabase()
        {
            using (var statelessSession = this._sessionFactory.OpenStatelessSession())
            {
                using (var tx = statelessSession.BeginTransaction())
                {
                    ExecuteSqlCommand(statelessSession, "analyze;");

                    // Closes the transaction that exists only to host ANALYZE; the session is
                    // disposed right after.
                    tx.Commit();
                }
            }
        }
    }
}
