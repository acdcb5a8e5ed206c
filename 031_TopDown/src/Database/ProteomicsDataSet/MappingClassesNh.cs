/*
 * Fluent NHibernate class maps that define how processing runs, parameter sets, targets, fragment
 * coverages, theoretical fragments, observed ion matches and hits are laid out in relational
 * tables, together with the flat Nh persistence classes those maps describe. Each Wrap method
 * copies a domain object into its Nh form, taking either the parent Nh object or a processing run
 * id so the child row can carry its foreign key. The chains are FragmentCoverage to
 * MatchingTheoreticalFragment to ObservedIonMatch, and Target to TargetObservedChargeStateMapping.
 * HitNh.MapAndAdd goes the other way and rebuilds a domain Hit from a stored row.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;
using TopDown.Database.ProteoformMapping;
using TopDown.Database;
using TopDown.Database.NHibernateEntities;
using TopDown.Results;
using TopDown.Search;
using TopDown.InstrumentData;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;

namespace TopDown.Database.ProteomicsDataSet
{
    #region ProcessingRun

    /// <summary>
    /// Maps a processing run with its decoy totals, its data file links and its parameter sets.
    /// </summary>
    class ProcessingRunMap : ClassMap<ProcessingRun>
    {
        public ProcessingRunMap()
        {
            Id(x => x.Id);

            Map(x => x.ProcessingType);
            Map(x => x.Description);
            // Status goes through NHibernate's generic enum type for ProcessingRunStatus, so only
            // values of that enum can round-trip through the column.
            Map(x => x.Status).CustomType<NHibernate.Type.EnumType<ProcessingRunStatus>>(); ;
            Map(x => x.ErrorMessage);

            Map(x => x.Created);
            Map(x => x.CreatedBy);
            Map(x => x.Host);
            Map(x => x.TotalRunTime);
            
            // A component adds no table: the three decoy aggregate values become columns of the
            // ProcessingRun row itself.
            Component(x => x.DecoyAggregates, mapping =>
                                                  {
                                                      mapping.Map(x => x.DecoyHitCount);
                                                      mapping.Map(x => x.DecoySumScores);
                                                      mapping.Map(x => x.DecoySumLogScores);    
                                                  });

            // AllDeleteOrphan means removing a mapping from this collection deletes its row, and
            // deleting the run deletes all its mappings.
            HasMany(x => x.DataFileMappings)
                .LazyLoad()
                .KeyColumn("ProcessingRunId")
                .Cascade.AllDeleteOrphan();

            // Cascade.All makes saves and deletes of the run reach its parameter sets, but unlike
            // the data file mappings, removing a set from the collection leaves its row in place.
            HasMany(x => x.ParameterSets)
                .LazyLoad()
                .KeyColumn("ProcessingRunId")
                .Cascade.All();

            LazyLoad();
        }
    }

    /// <summary>
    /// Link between a processing run and a data file, identified by the pair of DataFileId and
    /// ProcessingRunId rather than a surrogate id.
    /// </summary>
    class ProcessingRunDataFileMappingMap : ClassMap<ProcessingRunDataFileMapping>
    {
        public ProcessingRunDataFileMappingMap()
        {
            CompositeId()
                .KeyProperty(x => x.DataFileId, "DataFileId")
                .KeyReference(x => x.ProcessingRun, "ProcessingRunId");

            // ProcessingRunId is already written through the composite key, so this second mapping
            // of the same column is marked not insertable and not updatable to keep NHibernate
            // from writing it twice.
            References(x => x.ProcessingRun)
                .Column("ProcessingRunId")
                .Index("idx_ProcessingRunDataFileMappingMap_ProcessingRunId")
                .Not.Update()
                .Not.Insert();

            Component(x => x.DecoyAggregates, mapping =>
                                                  {
                                                      mapping.Map(x => x.DecoyHitCount);
                                                      mapping.Map(x => x.DecoySumScores);
                                                      mapping.Map(x => x.DecoySumLogScores);
                                                  });

            LazyLoad();
        }
    }
    
    #endregion
    
    #region ParameterSet

    class ParameterSetMap : ClassMap<ParameterSet>
    {
        public ParameterSetMap()
        {
            Id(x => x.Id);

            Map(x => x.Name);
            Map(x => x.OwningTypeFullName);
            Map(x => x.OwningInterfaceFullName);
            Map(x => x.IsDefault);
            Map(x => x.IsSelected);
            Map(x => x.AdditionalParameter);

            // Parameters are a collection of components with no identity of their own: each Key
            // and Value pair is a row in a child table keyed by ParameterSetId, with Key stored
            // under the column name ParameterKey.
            HasMany(x => x.Parameters)
                .LazyLoad()
                .KeyColumn("ParameterSetId")
                .Cascade.All()
                .Component(c =>
                               {
                                   c.Map(x => x.Key).Column("ParameterKey");
                                   c.Map(x => x.Value);
                               });
            
            LazyLoad();
        }
    }

    #endregion


    #region NhMaps

    /// <summary>
    /// Maps TargetNh to the Target table; its charge state mappings hang off it through TargetId.
    /// </summary>
    class TargetMap : ClassMap<TargetNh>
    {
        public TargetMap()
        {
            Table("Target");
            // The increment generator starts from the highest existing Id and counts up in memory,
            // instead of using a database sequence or a HiLo block.
            Id(x => x.Id).GeneratedBy.Increment();

            Map(x => x.Comment).Length(1000); //This is how we limit a column for Fluent
            Map(x => x.Mz);

            Map(x => x.ProcessingRunId).Column("ProcessingRunId"); //Not sure why this is explicitly required here

            // Inverse leaves the TargetId column to the child's Target reference. Subselect
            // fetching loads the mappings of all Targets from one query together, once any one of
            // those collections is first touched.
            HasMany(x => x.Mappings)
                .LazyLoad()
                .KeyColumn("TargetId")
                .Inverse() //NHibernate docs - ”The ‘cleanest’ way to handle a bidirectional one-to-many is to let only the parent side control the collection state.” - http://nhibernate.info/doc/nh/en/index.html#performance-fetching-batch
                .Cascade.SaveUpdate()
                .Fetch.Subselect() 
                .ForeignKeyCascadeOnDelete() //Fluent does not enable cascading deletes by default; we want it to delete all potentially dependent mappings. But for MySQL, the db handles it so set NHibernate flag to avoid confusion for the session and save a roundtrip here for increased performance.
                .Cascade.All();

            LazyLoad();
        }
    }

    /// <summary>
    /// Maps one observed charge state of a target, pointing at spectrum, neutral mass and charge
    /// state observation rows by plain id.
    /// </summary>
    class TargetObservedChargeStateMappingMap : ClassMap<TargetObservedChargeStateMappingNh>
    {
        public TargetObservedChargeStateMappingMap()
        {
            Table("TargetObservedChargeStateMapping");
            // HiLo with a max-lo of 100 hands out ids from blocks, so most inserts need no extra
            // database round trip to get a key.
            Id(x => x.Id).GeneratedBy.HiLo("100");

            // Not.LazyLoad loads the referenced Target together with each mapping instead of
            // leaving a proxy; the TargetId index serves lookups from Target.Mappings.
            References(x => x.Target)
                .Column("TargetId")
                .Index("TargetObservedChargeStateMapping_Target_Index")
                .Not.LazyLoad();

            //Nullable here to allow for MSPathFinder results where all of these ids will be null
            Map(x => x.SpectrumId)
              .Index("TargetObservedChargeStateMapping_Spectrum_Index");
            Map(x => x.NeutralMassId)
                .Index("TargetObservedChargeStateMapping_NeutralMass_Index").Nullable();
            Map(x => x.ChargeStateObservationId)
                .Index("TargetObservedChargeStateMapping_ChargeStateObservation_Index").Nullable();
            
            LazyLoad();
        }
    }

    /// <summary>
    /// Flat storage form of a fragment coverage that keeps the target and precursor as ids rather
    /// than object references.
    /// </summary>
    class FragmentCoverageNh
    {
        /// <summary>
        /// TargetId needs a non-null Target; MatchingPrecursorId becomes null when there is no
        /// precursor. Hits and MatchingFragments stay null here, and processingRunId is supplied by
        /// the caller.
        /// </summary>
        public static FragmentCoverageNh Wrap(FragmentCoverage fragmentCoverage, int processingRunId)
        {
            return new FragmentCoverageNh
                       {
                           Id = fragmentCoverage.Id,
                           
                           TargetId = fragmentCoverage.Target.Id,
                           ProcessingRunId = processingRunId,

                           MatchingPrecursorId =
                               (fragmentCoverage.MatchingPrecursor != null)
                                   ? (int?) fragmentCoverage.MatchingPrecursor.Id
                                   : null,

                           NTerminalIons = fragmentCoverage.NTerminalIons,
                           CTerminalIons = fragmentCoverage.CTerminalIons,
                           IsDecoy = fragmentCoverage.IsDecoy
                       };
        }

        public int Id { get; set; }
        public int TargetId { get; set; }
        public int ProcessingRunId { get; set; }
        public int? MatchingPrecursorId { get; set; }
        public ICollection<HitNh> Hits { get; set; }
        public IEnumerable<MatchingTheoreticalFragmentNh> MatchingFragments { get; set; }
        public int NTerminalIons { get; set; }
        public int CTerminalIons { get; set; }
        public bool IsDecoy { get; set; }
    }

    class FragmentCoverageMap : ClassMap<FragmentCoverageNh>
    {
        public FragmentCoverageMap()
        {
            Table("FragmentCoverage");
            Id(x => x.Id).GeneratedBy.HiLo("100");

            // These ids are plain columns, not References, so loading a coverage never pulls in
            // its Target or precursor.
            Map(x => x.ProcessingRunId).Column("ProcessingRunId");
            Map(x => x.TargetId);
            Map(x => x.MatchingPrecursorId);

            // No cascade is set on Hits, so HitNh rows are not saved when their coverage is saved
            // and must be persisted on their own.
            HasMany(x => x.Hits)
                .LazyLoad()
                .KeyColumn("FragmentCoverageId")
                .Not.LazyLoad(); //Hit nh method should always get hydrated when the fragment coverage nh is loaded.

            // Cascade.All means saving a FragmentCoverageNh also saves every
            // MatchingTheoreticalFragmentNh in this collection.
            HasMany(x => x.MatchingFragments)
                    .LazyLoad()
                    .KeyColumn("FragmentCoverageId")
                    .Cascade.All();

            Map(x => x.NTerminalIons);
            Map(x => x.CTerminalIons);
            Map(x => x.IsDecoy).Index("idx_FragmentCoverageDecoy"); //Allows us to slim down result tables after filtering

            LazyLoad();
        }
    }

    /// <summary>
    /// Storage form of one theoretical fragment that matched, owned by a FragmentCoverageNh and
    /// parent of its observed ion matches.
    /// </summary>
    internal class MatchingTheoreticalFragmentNh
    {
        /// <summary>
        /// The parent coverage is set as an object so NHibernate writes FragmentCoverageId through
        /// the reference; IonType is built from the domain ion type, and Matches stays null.
        /// </summary>
        public static MatchingTheoreticalFragmentNh Wrap(FragmentCoverageNh fragmentCoverage, MatchedTheoreticalFragment matchingTheoreticalFragment)
              {
                  return new MatchingTheoreticalFragmentNh
                  {
                      CleavageSiteIndex = matchingTheoreticalFragment.CleavageSiteIndex,
                      FragmentCoverage = fragmentCoverage,
                      IonNumber = matchingTheoreticalFragment.IonNumber,
                      IonType = new IonType(matchingTheoreticalFragment.IonType),
                      Name = matchingTheoreticalFragment.Name,
                      TheoreticalMass = matchingTheoreticalFragment.TheoreticalMass
                  };
              }

        public int Id { get; set; }
        public FragmentCoverageNh FragmentCoverage { get; internal set; }
        public string Name { get; set; }
        public IonType IonType { get; set; }
        public int IonNumber { get; set; }
        public int CleavageSiteIndex { get; set; }
        public double TheoreticalMass { get; set; }
        public IEnumerable<ObservedIonMatchNh> Matches;
    }

    sealed class MatchingTheoreticalFragmentMap : ClassMap<MatchingTheoreticalFragmentNh>
    {
        public MatchingTheoreticalFragmentMap()
        {
            Table("MatchingTheoreticalFragment");
            Id(x => x.Id).GeneratedBy.HiLo("100");

            References(x => x.FragmentCoverage)
                .Column("FragmentCoverageId")
                .Index("matchingtheoreticalfragment_fragmentcoverageid_index");
            Map(x => x.Name);
            // IonType is a separate mapped entity stored as an IonTypeId foreign key, not as a
            // value column of this row.
            References(x => x.IonType)
                .Column("IonTypeId")
                .Index("matchingtheoreticalfragment_iontype_index");
            Map(x => x.IonNumber);
            Map(x => x.CleavageSiteIndex);
            Map(x => x.TheoreticalMass);

            // Inverse leaves the MatchingTheoreticalFragmentId column to ObservedIonMatchNh's
            // reference, and the ON DELETE CASCADE foreign key lets the database remove a
            // fragment's matches when the fragment row is deleted.
            HasMany(x => x.Matches)
                .LazyLoad()
                .KeyColumn("MatchingTheoreticalFragmentId")
                .Inverse() //NHibernate docs - ”The ‘cleanest’ way to handle a bidirectional one-to-many is to let only the parent side control the collection state.” - http://nhibernate.info/doc/nh/en/index.html#performance-fetching-batch
                .Cascade.SaveUpdate()
                .Fetch.Subselect()
                .ForeignKeyCascadeOnDelete() //Fluent does not enable cascading deletes by default; we want it to delete all potentially dependent mappings. But for MySQL, the db handles it so set NHibernate flag to avoid confusion for the session and save a roundtrip here for increased performance.
                .Cascade.All(); 

            LazyLoad();
        }
    }

    /// <summary>
    /// Storage form of one observed ion matched to a theoretical fragment, with its mass errors and
    /// score.
    /// </summary>
    class ObservedIonMatchNh
    {
        /// <summary>
        /// MatchingFragmentId is the Id of the summary that InferredMassFromSummary.GetSummary
        /// returns for the observed fragment, not the fragment's own id.
        /// </summary>
        public static ObservedIonMatchNh Wrap(MatchingTheoreticalFragmentNh matchingTheoreticalFragment, ObservedIonMatch observedIonMatch)
        {
            return new ObservedIonMatchNh
            {
                MatchingTheoreticalFragment = matchingTheoreticalFragment,
                MatchingFragmentId = InferredMassFromSummary.GetSummary(observedIonMatch.MatchingFragment).Id,
                MassDifferenceDaltons = observedIonMatch.MassDifferenceDaltons,
                MassDifferencePPM = observedIonMatch.MassDifferencePpm,
                Score = observedIonMatch.Score
            };
        }

        public int Id { get; set; }
        public MatchingTheoreticalFragmentNh MatchingTheoreticalFragment { get; internal set; }
        public int MatchingFragmentId { get; set; }
        public double MassDifferenceDaltons { get; set; }
        public double MassDifferencePPM { get; set; }
        public double Score { get; set; }        
    }

    sealed class ObservedIonMatchMap : ClassMap<ObservedIonMatchNh>
    {
        public ObservedIonMatchMap()
        {
            Table("ObservedIonMatch");
            Id(x => x.Id).GeneratedBy.HiLo("100");

            // Stored as a plain int column, so the database keeps no foreign key from this column
            // to the summary row.
            Map(x => x.MatchingFragmentId);

            References(x => x.MatchingTheoreticalFragment)
                .Column("MatchingTheoreticalFragmentId")
                .Index("observedionmatch_matchingtheoreticalfragmentid_index");
            Map(x => x.MassDifferenceDaltons);
            Map(x => x.MassDifferencePPM);
            Map(x => x.Score);

            LazyLoad();
        }
    }
    #endregion

    #region HitNh

    /// <summary>
    /// Storage form of a hit that links one fragment coverage to one proteoform and holds its
    /// scores.
    /// </summary>
    class HitNh
    {
        /// <summary>
        /// LambdaScore and LambdaConfidenceScore are cast explicitly to double to fit the double
        /// columns; every other score is copied unchanged.
        /// </summary>
        internal static HitNh Wrap(FragmentCoverageNh fragmentCoverage, ChemicalProteoformNh proteoform, Hit hit)
        {
            return new HitNh
            {
                FragmentCoverage = fragmentCoverage,
                Proteoform = proteoform,
                MassDifferenceDaltons = hit.MassDifferenceDaltons,
                MassDifferencePpm = hit.MassDifferencePpm,
                ProbabilityScore = hit.ProbabilityScore,
                ExpectedValueScore = hit.ExpectedValueScore,
                ParsimonyScore = hit.ParsimonyScore,
                LambdaLikelihoodScore = hit.LambdaLikelihoodScore,
                LambdaScore = (double)hit.LambdaScore,
                CScore = hit.CScore,
                LambdaConfidenceScore = (double)hit.LambdaConfidenceScore,
                // The built Hit carries no q-value (FDR results are stored on their own), so the
                // column keeps its default.
                IsBiomarkerHit = hit.IsBiomarkerHit
            };
        }
        //Key including bi-directional child references
        public int Id { get; set; }
        public FragmentCoverageNh FragmentCoverage { get; set; }
        public ChemicalProteoformNh Proteoform { get; set; }
        public double MassDifferenceDaltons { get; set; }
        public double MassDifferencePpm { get; set; }
        public double ProbabilityScore { get; set; }
        public double ExpectedValueScore { get; set; }
        public double ParsimonyScore { get; set; }
        public double LambdaLikelihoodScore { get; set; }
        public double LambdaScore { get; set; }
        public double CScore { get; set; }
        public double LambdaConfidenceScore { get; set; }
        public double QValue { get; set; }
        public bool IsBiomarkerHit { get; set; }

        /// <summary>
        /// Reverse of Wrap: the domain Hit is created through fragmentCoverage.CreateAndAddNewHit,
        /// so it is already attached to the coverage when the stored scores are copied onto it.
        /// QValue is not copied back, and the FragmentCoverage and Proteoform properties of this
        /// row are not used; the caller passes the domain counterparts instead.
        /// </summary>
        public Hit MapAndAdd(FragmentCoverage fragmentCoverage, ChemicalProteoform proteoform)
        {
            var hit = fragmentCoverage.CreateAndAddNewHit(proteoform);
            hit.MassDifferenceDaltons = MassDifferenceDaltons;
            hit.MassDifferencePpm = MassDifferencePpm;
            hit.ProbabilityScore = ProbabilityScore;
            hit.ExpectedValueScore = ExpectedValueScore;
            hit.ParsimonyScore = ParsimonyScore;
            hit.LambdaLikelihoodScore = LambdaLikelihoodScore;
            hit.LambdaScore = LambdaScore;
            hit.CScore = CScore;
            hit.LambdaConfidenceScore = LambdaConfidenceScore;
            hit.IsBiomarkerHit = IsBiomarkerHit;
            return hit;
        }
    }

    #endregion
}
