/*
 * Fluent NHibernate mappings that describe how hits, qualitative results, quantitative hits and
 * data-set metadata are stored, plus small lookup tables named after enum types. Each map's
 * constructor only declares the table, identifier, columns and indexes; NHibernate reads these
 * when it builds its configuration. Generated entities draw ids from HiLo blocks, while lookup
 * rows take ids supplied by the application. Metadata has no surrogate id: its identity is the
 * combination of key, table name and external id.
 */
using FluentNHibernate.Mapping;
using NHibernate.Type;
using TopDown.Database.NHibernateEntities;
using TopDown.Database.ProteoformMapping;
using TopDown.InstrumentData;
using TopDown.Results;

namespace TopDown.Database.ProteomicsDataSet
{
    internal sealed class HitMap : ClassMap<HitNh>
    {
        public HitMap()
        {
            Table("Hit");
            // HiLo with a max-lo of 100 lets the session hand out up to 100 ids before it has to
            // read the next block value from the database.
            Id(x => x.Id)
                .GeneratedBy.HiLo("100");

            // SaveUpdate cascade means saving or updating a hit also saves or updates the
            // proteoform it points to, so a new proteoform need not be persisted first.
            References(x => x.Proteoform)
                .Column("ChemicalProteoformId")
                .Cascade.SaveUpdate();

            References(x => x.FragmentCoverage)
                .Column("FragmentCoverageId");

            Map(x => x.MassDifferenceDaltons);
            Map(x => x.MassDifferencePpm);
            Map(x => x.IsBiomarkerHit);
            Map(x => x.ProbabilityScore)
                .Index("hit_probabilityScore_index");
            Map(x => x.ExpectedValueScore)
                .Index("hit_expectedValueScore_index");
            Map(x => x.ParsimonyScore)
                .Index("hit_parsimonyScore_index");
            Map(x => x.LambdaScore)
                .Index("hit_lambdaScore_index");
            Map(x => x.LambdaLikelihoodScore)
                .Index("hit_lambdaLikelihoodScore_index");
            Map(x => x.LambdaConfidenceScore)
                .Index("hit_lambdaConfidenceScore_index");
            Map(x => x.CScore)
                .Index("hit_cScore_index");
            Map(x => x.QValue)
                .Index("hit_qValue_index");

            // Turning off lazy loading makes NHibernate return real HitNh instances rather than
            // proxies.
            Not.LazyLoad();
        }
    }

    //////// Trivial mappings

    internal sealed class MassTypeMap : ClassMap<Reference<MassType>>
    {
        public MassTypeMap()
        {
            // The table name comes from the enum type's name, so renaming MassType changes which
            // table this lookup maps to.
            Table(typeof(MassType).Name);
            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }

    internal sealed class DataFileStatusMap : ClassMap<Reference<DataFileStatus>>
    {
        public DataFileStatusMap()
        {
            Table(typeof(DataFileStatus).Name);
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
        }
    }

    internal sealed class QualitativeResultMap : ClassMap<QualitativeResultNh>
    {
        public QualitativeResultMap()
        {
            Table("QualitativeResult");
            Id(x => x.Id)
                .GeneratedBy.HiLo("100");
            // AggregationLevel and ExternalId both name the same index, so schema generation
            // builds one index over the two columns.
            Map(x => x.AggregationLevel)
                .Index("idx_qualitativeResult_externalId_aggLevel")
                .CustomType<EnumType<AggregationLevel>>()
                .Not.Nullable();
            Map(x => x.ExternalId)
                .Index("idx_qualitativeResult_externalId_aggLevel");
            Map(x => x.Pvalue);
            Map(x => x.Qvalue);
            Map(x => x.GlobalQvalue)
                .Index("idx_qualitativeResult_global_qvalue");
            Map(x => x.FragmentCoverageId);

            Not.LazyLoad();
        }
    }
    internal class AggregationLevelMap : ClassMap<Reference<AggregationLevel>>
    {
        public AggregationLevelMap()
        {
            Table(typeof(AggregationLevel).Name);
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
        }
    }

    internal sealed class QuantHitMap : ClassMap<QuantHitNh>
    {
        public QuantHitMap()
        {
            Table("QuantHit");
            Id(x => x.Id)
                .GeneratedBy.HiLo("100");
            Map(x => x.NeutralMassId);
            Map(x => x.HitType)
                .CustomType<EnumType<QuantHitType>>()
                .Not.Nullable();
            // FalseDiscoveryRate and NegativeLogFalseDiscoveryRate share one index name, so schema
            // generation puts both columns into a single index.
            Map(x => x.FalseDiscoveryRate)
                .Index("quanthit_logfdr_index");
            Map(x => x.NegativeLogFalseDiscoveryRate)
                .Index("quanthit_logfdr_index");
            Map(x => x.Estimate)
                .Index("quanthit_estimate_index");
            Map(x => x.Lower);
            Map(x => x.Upper);

            Not.LazyLoad();
        }
    }
    internal class QuantHitTypeMap : ClassMap<Reference<QuantHitType>>
    {
        public QuantHitTypeMap()
        {
            Table(typeof(QuantHitType).Name);
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
        }
    }
    /// <summary>
    /// Plain key/value row stored as its own composite identity; NHibernate needs the Equals and
    /// GetHashCode overrides below to compare such ids.
    /// </summary>
    internal class Metadata
    {
        public Metadata() 
        {
        }

        public Metadata(string key, string value, string tableName = null, int externalId = 0)
        {
            Key = key;
            Value = value;
            // A null table name becomes empty, so HasExternalTableId reports no external table and
            // hashing falls back to the key alone.
            TableName = tableName ?? string.Empty;
            ExternalId = externalId;
        }

        public string TableName { get; protected set; }
        public int ExternalId { get; protected set; }
        public string Key { get; protected set; }
        public string Value { get; internal set; }

        private bool HasExternalTableId()
        {
            return !string.IsNullOrEmpty(TableName);
        }

        public override bool Equals(object obj)
        {
            if (obj is Metadata)
            {
                var m = obj as Metadata;
                // Value is part of equality even though it is not part of the identifier, so two
                // rows with the same id but different values compare unequal.
                return Key == m.Key && Value == m.Value && TableName == m.TableName && ExternalId == m.ExternalId;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Equal objects share every field, so each branch gives them the same hash; e.g. new
            // Metadata("k","v") hashes to "k".GetHashCode().
            if (HasExternalTableId())
                return Key.GetHashCode() ^ TableName.GetHashCode() ^ ExternalId.GetHashCode();
            else if (Key == null)
                return -1;
            else
                return Key.GetHashCode();
        }
    }

    internal sealed class MetadataMap : ClassMap<Metadata>
    {
        public MetadataMap()
        {
            Table("PdsMetadata");
            // The Key property is stored in a column named MetadataKey, and together with
            // TableName and ExternalId it forms the table's identifier.
            CompositeId().KeyProperty(x => x.Key, "MetadataKey")
                         .KeyProperty(x => x.TableName)
                         .KeyProperty(x => x.ExternalId);
            Map(x => x.Value);
            Not.LazyLoad();
        }
    }
}
