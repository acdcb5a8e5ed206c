/*
 * Maps score type definitions, their per-result-set default and visibility flags, result
 * parameters and per-hit score values. ResultSetToScoreType and HitScore are keyed by a pair of
 * references rather than a generated id, so each pair of result set and score type, or of hit and
 * score type, is one row.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class ScoreTypeMap : ClassMap<ScoreTypeNh>
    {
        public ScoreTypeMap()
        {
            Table("ScoreType");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.Description);
            Map(x => x.Keyword);
            Map(x => x.Format);
            Map(x => x.BadValueRange);
            Map(x => x.GoodValueRange);
            Map(x => x.IsLogScale);
            Map(x => x.ScoreDirection).CustomType<NHibernate.Type.EnumType<ResultReport.ScoreDirection>>().Not.Nullable();
            Not.LazyLoad();
        }
    }

    internal sealed class ResultSetToScoreTypeMap : ClassMap<ResultSetToScoreTypeNh>
    {
        public ResultSetToScoreTypeMap()
        {
            Table("ResultSetToScoreType");
            // The key parts write ResultSetId and ScoreTypeId; the references below map the same
            // columns and are kept out of inserts so that each column is written once.
            CompositeId()
                .KeyReference(x => x.ResultSet, "ResultSetId")
                .KeyReference(x => x.ScoreType, "ScoreTypeId");
            References(x => x.ResultSet).Column("ResultSetId").Index("idx_ResultSetToScoreType_ResultSetId").Not.Insert();
            References(x => x.ScoreType).Column("ScoreTypeId").Index("idx_ResultSetToScoreType_ScoreTypeId").Not.Insert();
            Map(x => x.IsDefault);
            Map(x => x.IsVisible);
            Not.LazyLoad();
        }
    }

    internal sealed class ResultParameterMap : ClassMap<ResultParameterNh>
    {
        public ResultParameterMap()
        {
            Table("ResultParameter");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            // Nullable, so a parameter can be saved without a result set.
            References(x => x.ResultSet).Column("ResultSetId").Nullable();
            Map(x => x.GroupName);
            Map(x => x.Name);
            Map(x => x.Value);
            Not.LazyLoad();
        }
    }

    internal sealed class MinimalHitScoreMap : ClassMap<MinimalHitScoreNh>
    {
        public MinimalHitScoreMap()
        {
            Table("HitScore");
            CompositeId()
                .KeyReference(x => x.MinimalHitWrapper, "HitId")
                .KeyReference(x => x.ScoreType, "ScoreTypeId");

            // As in ResultSetToScoreTypeMap, these references repeat the key columns and skip
            // inserts; they add a named index on each column.
            References(x => x.MinimalHitWrapper).Column("HitId").Index("idx_MinimalHitScore_HitId").Not.Insert();
            References(x => x.ScoreType).Column("ScoreTypeId").Index("idx_MinimalHitScore_ScoreTypeId").Not.Insert();
            Map(x => x.Value);
            Not.LazyLoad();
        }
    }
}
